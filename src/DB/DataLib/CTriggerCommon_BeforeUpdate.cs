using System;
using System.Data;
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// A standard trigger class for Update operation to be used in a CDao instance.
	///	This trigger holds only OnExecuteBeforeTrigger delegate handler.
	/// </summary>
	public class CTriggerCommon_BeforeUpdate : CTrigger
	{
		public CTriggerCommon_BeforeUpdate() 
			: base("CTriggerCommon_BeforeUpdate", TriggerOperationEnum.UPDATE)
		{
			this.OnExecuteBeforeTrigger += new TriggerExecuteBeforeHandler(DoBeforeUpdateTrigger);
		}

		/// <summary>
		/// On update, modified_on and modified_by are always overwritten rather than filled only
		/// when empty.
		/// </summary>
		private int DoBeforeUpdateTrigger(object obj)
		{
			//auto-assign the following fields before an entity is updated.
			//modified_on, modified_by, row_guid

			int ret = 0;
			if (obj == null) return ret;

			CMetaInfo info = CMetaInfoRegistry.MetaInfos[obj.GetType()];

			if (info != null)
			{
				DateTime server_dt = CDbFuncs.GetServerDateTime(this._db_conn, this._db_tx);
				string strModifyBy = CFuncs.GetCurrentUid();
				CPropertyDictionary dict = info.GetPropertyDictionary();
				if (CFuncs.IsEmpty(strModifyBy)) strModifyBy = "(unknown)";

				//modified_on
				try
				{
					if (dict.ContainsKey("modified_on"))
						dict["modified_on"].SetValue(obj, server_dt, null);
				}
				catch { }

				//modified_by
				try
				{
					if (dict.ContainsKey("modified_by"))
					{
						object old_value = dict["modified_by"].GetValue(obj, null);
						dict["modified_by"].SetValue(obj, strModifyBy, null);
					}
				}
				catch { }

				//row_guid
				try
				{
					if (dict.ContainsKey("row_guid"))
					{
						Guid g = CFuncs.ToGuid(dict["row_guid"].GetValue(obj, null));
						// An existing row_guid is kept. A new one is made only if it is empty, and
						// the value is written back as a Guid or as a string to match the column
						// type.
						if(g == Guid.Empty) g = Guid.NewGuid(); //should not happen
						if (info.Fields["row_guid"].DataType == DbType.Guid)
							dict["row_guid"].SetValue(obj, g, null);
						else
							dict["row_guid"].SetValue(obj, g.ToString(), null);
					}
				}
				catch { }
			}
			return ret;
		}
	}
}
