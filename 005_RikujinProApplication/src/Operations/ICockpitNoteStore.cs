/*
 * Stores note entries per customer id. Callers can load a customer's list, append, update, delete
 * one entry by its entry id, or clear all of a customer's entries.
 */
using System.Collections.Generic;

namespace RikujinPro.Application.Operations;

public interface ICockpitNoteStore
{
    IReadOnlyList<CockpitNoteEntry> Load(string customerId);
    void Append(string customerId, CockpitNoteEntry entry);
    void Update(string customerId, CockpitNoteEntry entry);
    void Delete(string customerId, string entryId);
    void DeleteAll(string customerId);
}
