/*
 * Loads and saves the whole mail template set as one unit.
 */
namespace RikujinPro.Application.Operations;

public interface IMailTemplateStore
{
    MailTemplateSet Load();
    void Save(MailTemplateSet templates);
}
