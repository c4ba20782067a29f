/*
 * Copies DataTable rows between tables by column name and builds a destination schema from a
 * source one. CopyTb walks the source rows in order: for each, it fills a new destination row from
 * every source column, raises OnCopyRecord, then adds the row. CopySchema can run first so the
 * destination has matching columns.
 */
using System;
using System.Data;

namespace Alnovo.Common
{
    public class CTable
    {
        /// <summary>
        /// Handlers receive the zero-based source row index together with both rows.
        /// </summary>
        public delegate void OnCopyRecordHandler(int iRow_id, DataRow src_row, DataRow dst_row);
        public event OnCopyRecordHandler OnCopyRecord = null;

        public void CopyTb(DataTable src_tb, DataTable dst_tb) 
        {
            CopyTb(src_tb, dst_tb, false);
        }

        /// <summary>
        /// Only source columns are read, so destination columns with no source counterpart keep
        /// their new-row defaults.
        /// </summary>
        public void CopyTb(DataTable src_tb, DataTable dst_tb, bool bRaise_err_when_fld_missing)
        {
            DataRow src_row, dst_row;
            DataColumn iCol;

            for (int iRow = 0; iRow < src_tb.Rows.Count; iRow++)
            {
                src_row = src_tb.Rows[iRow]; dst_row = dst_tb.NewRow();
                for (int iCfg = 0; iCfg < src_tb.Columns.Count; iCfg++)
                {
                    iCol = src_tb.Columns[iCfg];

                    // In strict mode, the first column the destination lacks or the first failed
                    // assignment throws out of the method, and rows already copied stay in dst_tb.
                    if (bRaise_err_when_fld_missing)
                    {
                        dst_row[iCol.ColumnName] = src_row[iCol.ColumnName];
                    }
                    else
                    {
                        // if field does not exists, will ignore all this copy.
                        try
                        {
                            // Any exception is swallowed, so only this one column is skipped and
                            // the later columns of the row are still copied.
                            dst_row[iCol.ColumnName] = src_row[iCol.ColumnName];
                        }
                        catch (Exception) { }
                    }
                }

                // raise event.
                if (OnCopyRecord != null)
                {
                    // Raised before the row is added, so a handler can still change values in
                    // dst_row and they are stored.
                    OnCopyRecord(iRow, src_row, dst_row);
                }

                dst_tb.Rows.Add(dst_row);
            }
        }

        /// <summary>
        /// Copies name, type, AllowDBNull, MaxLength and Unique for each column. A name already
        /// present in dst_tb makes Columns.Add throw DuplicateNameException.
        /// </summary>
        public static void CopySchema(DataTable src_tb, DataTable dst_tb)
        {
            DataColumn src_col, dst_col;

            for (int iCfg = 0; iCfg < src_tb.Columns.Count; iCfg++)
            {
                src_col = src_tb.Columns[iCfg];
                dst_col = new DataColumn(src_col.ColumnName, src_col.DataType);
                dst_col.AllowDBNull = src_col.AllowDBNull;
                dst_col.MaxLength = src_col.MaxLength;
                dst_col.Unique = src_col.Unique;

                dst_tb.Columns.Add(dst_col);
            }
        }
    }
}
