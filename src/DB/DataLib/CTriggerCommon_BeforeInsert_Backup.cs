using System;
using System.Data;
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// A standard trigger class for Insert operation to be used in a CDao instance.
	///	This trigger holds only OnExecuteBeforeTrigger delegate handler.
	/// </summary>
	public class CTriggerCommon_BeforeInsert_Backup : CTrigger
	{
		public CTriggerCommon_BeforeInsert_Backup() 
			: base("CTriggerCommon_BeforeInsert_Backup", TriggerOperationEnum.INSERT)
		{
			this.OnExecuteBeforeTrigger += new TriggerExecuteBeforeHandler(DoBeforeInsertTrigger);
		}

		/// <summary>
		/// Fills deleted_on, deleted_by and version for a record about to be inserted. A blank uid
		/// is stored as is here, with no "(unknown)" fallback.
		/// </summary>
		private int DoBeforeInsertTrigger(object obj)
		{
			//auto-assign the following fields before an entity is inserted.
			//deleted_on, deleted_by, version

			int ret = 0;
			if (obj == null) return ret;

			CMetaInfo info = CMetaInfoRegistry.MetaInfos[obj.GetType()];

			if (info != null)
			{
				object cur_val = null;
				DateTime server_dt = CDbFuncs.GetServerDateTime(this._db_conn, this._db_tx);
				string strModifyBy = CFuncs.GetCurrentUid();
				CPropertyDictionary dict = info.GetPropertyDictionary();

				//deleted_on
				try
				{
					cur_val = dict["deleted_on"].GetValue(obj, null);
					if (CFuncs.ToDate(cur_val) == DateTime.MinValue)
					{
						//assign deleted server datetime
						if (dict.ContainsKey("deleted_on"))
							dict["deleted_on"].SetValue(obj, server_dt, null);
					}
				}
				catch { }

				//deleted_by
				try
				{
					cur_val = dict["deleted_by"].GetValue(obj, null);
					if(CFuncs.IsEmpty(cur_val))
					{
						//assign uid
						if (dict.ContainsKey("deleted_by"))
							dict["deleted_by"].SetValue(obj, strModifyBy, null);
					}
				}
				catch { }

				//version
				try
				{
					if (dict.ContainsKey("version"))
					{
						// Version is always overwritten with a new id from CLastID for this table,
						// whatever value it had.
						cur_val = (int)CLastID.GetNewID(this.DbConn,this.DbTrans,info.TableName);
						dict["version"].SetValue(obj, cur_val, null);
					}
				}
				catch { }
			}
			return ret;
		}
	}
}
