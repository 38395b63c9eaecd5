/*
 * Five-member enum whose values run zero to four in declaration order.
 */
namespace RikujinPro.Core.Domain;

public enum Rokushin { Kyodai, Fubo, Shison, Saizai, Kanki }
