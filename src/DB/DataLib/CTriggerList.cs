using System;
using System.Collections.Generic;
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// A collection class to store ITrigger instances.
	/// </summary>
	public class CTriggerList : List<ITrigger>
	{
		/// <summary>
		/// Creates a CTrigger instance of the given input parameters and add it to this instance collection.
		/// </summary>
		/// <param name="trigger_name">A name of the trigger</param>
		/// <param name="trigger_operation">A trigger operation type, i.e. INSERT, UPDATE or DELETE</param>
		/// <param name="dExecuteAfterTrigger">Actions to be executed after the operation</param>
		/// <param name="dExecuteBeforeTrigger">Actions to be executed before the operation</param>
		public void Add(string trigger_name, TriggerOperationEnum trigger_operation,
			TriggerExecuteAfterHandler dExecuteAfterTrigger, TriggerExecuteBeforeHandler dExecuteBeforeTrigger)
		{
			//add a new trigger.
			CTrigger obj = new CTrigger(trigger_name, trigger_operation, dExecuteAfterTrigger, dExecuteBeforeTrigger);
			base.Add(obj);
		}

		/// <summary>
		/// Returns an ITrigger instance of the given trigger name from this instance collection.
		/// </summary>
		/// <param name="trigger_name">A name of the trigger</param>
		/// <returns>ITrigger object</returns>
		public ITrigger this[string trigger_name]
		{
			// Names are matched without regard to case and null entries are skipped.
			get 
			{
				//find the trigger of the given name
				ITrigger obj = this.Find(p =>
					{
						if (p == null) return false;
						int ret = String.Compare(p.Name, trigger_name, true);
						return ret == 0;
					}
				);

				//create a special trigger type: backup_trigger 
				//   - must be the type of CTriggerCommon_BeforeInsert_Backup.
				if (obj == null)
				{
					// The three reserved names create their standard trigger on first lookup and
					// add it to this list, so later lookups return the same instance. Any other
					// unknown name returns null.
					if (CFuncs.IsEqual(trigger_name, "__backup_trigger"))
					{
						CTriggerCommon_BeforeInsert_Backup t = new CTriggerCommon_BeforeInsert_Backup();
						this.Add(t);
						obj = t;
					}
					else if (CFuncs.IsEqual(trigger_name, "__std_before_insert_trigger"))
					{
						//create a new std_before_insert_trigger
						CTriggerCommon_BeforeInsert t = new CTriggerCommon_BeforeInsert();
						this.Add(t);
						obj = t;
					}
					else if (CFuncs.IsEqual(trigger_name, "__std_before_update_trigger"))
					{
						CTriggerCommon_BeforeUpdate t = new CTriggerCommon_BeforeUpdate();
						this.Add(t);
						obj = t;
					}
				}
				return obj;
			}
		}
	}
}
