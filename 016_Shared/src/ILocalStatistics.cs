/*
 * Local store of JSON statistics records keyed by uuid. Records are read in batches, optionally
 * filtered by state, and updated by row id. They can be deleted one at a time, all together, or by
 * a date threshold.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    public interface ILocalStatistics
    {
        int AddItem(string uuid, string json);
        List<LocalStatRecord> ReadItems(string uuid, StateEnum? state, int batchSize = 100);

        int Update(long rowId, StateEnum state, int numRetries);
        int Update(long rowId, StateEnum state);
        int DeleteRecord(long rowid);
        int EmptyTable();
        int Delete(DateTime threshold);
    }
}
