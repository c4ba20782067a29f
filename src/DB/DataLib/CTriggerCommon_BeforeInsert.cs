/*
 * Fills audit and identity columns on an entity just before it is inserted, and only where the
 * current value is empty. The constructor registers DoBeforeInsertTrigger as the before-execute
 * handler. The handler finds the entity's metadata by its runtime type and reads and writes
 * properties through the property dictionary. It fills modified_on and created_on with server
 * time, modified_by and created_by with the current uid, and row_guid with a new Guid. For a
 * single-column primary key it takes a new id from CLastID or a new Guid.
 */
using System;
using System.Data;
using Alnovo.Common;

namespace Alnovo.DB.DataLib
{
	/// <summary>
	/// A standard trigger class for Insert operation to be used in a CDao instance.
	///	This trigger holds only OnExecuteBeforeTrigger delegate handler.
	/// </summary>
	public class CTriggerCommon_BeforeInsert : CTrigger
	{
		public CTriggerCommon_BeforeInsert() 
			: base("CTriggerCommon_BeforeInsert", TriggerOperationEnum.INSERT)
		{
			this.OnExecuteBeforeTrigger += new TriggerExecuteBeforeHandler(DoBeforeInsertTrigger);
		}

		private int DoBeforeInsertTrigger(object obj)
		{
			//auto-assign the following fields before an entity is inserted.
			//modified_on, modified_by, created_on, created_by, row_guid, and assign a new id if the primary key value is empty

			int ret = 0;
			// A null entity is skipped and the handler still returns 0.
			if (obj == null) return ret;

			CMetaInfo info = CMetaInfoRegistry.MetaInfos[obj.GetType()];

			if (info != null)
			{
				object cur_val = null;
				// Server time is read once through the trigger's connection and transaction, so
				// modified_on and created_on set in one call get the same value.
				DateTime server_dt = CDbFuncs.GetServerDateTime(this._db_conn, this._db_tx);
				CPropertyDictionary dict = info.GetPropertyDictionary();
				string strModifyBy = CFuncs.GetCurrentUid();
				// With no current uid, the by-columns get the "(unknown)" marker instead of
				// staying empty.
				if (CFuncs.IsEmpty(strModifyBy)) strModifyBy = "(unknown)";

				//modified_on
				try
				{
					// Each column has its own try with an empty catch, so an error on one column
					// leaves it unchanged and the following columns are still processed.
					cur_val = dict["modified_on"].GetValue(obj, null);
					// ToDate returning DateTime.MinValue is taken as unset; an existing timestamp
					// is kept.
					if (CFuncs.ToDate(cur_val) == DateTime.MinValue)
					{
						//assign server datetime
						if (dict.ContainsKey("modified_on"))
							dict["modified_on"].SetValue(obj, server_dt, null);
					}
				}
				catch { }

				//modified_by
				try
				{
					cur_val = dict["modified_by"].GetValue(obj, null);
					if(CFuncs.IsEmpty(cur_val))
					{
						//assign uid
						if (dict.ContainsKey("modified_by"))
							dict["modified_by"].SetValue(obj, strModifyBy, null);
					}
				}
				catch { }

				//created_on
				try
				{
					cur_val = dict["created_on"].GetValue(obj, null);
					if (CFuncs.ToDate(cur_val) == DateTime.MinValue)
					{
						//assign server datetime
						if (dict.ContainsKey("created_on"))
							dict["created_on"].SetValue(obj, server_dt, null);
					}
				}
				catch { }

				//created_by
				try
				{
					cur_val = dict["created_by"].GetValue(obj, null);
					if (CFuncs.IsEmpty(cur_val))
					{
						//assign uid
						if (dict.ContainsKey("created_by"))
							dict["created_by"].SetValue(obj, strModifyBy, null);
					}
				}
				catch { }


				//row_guid
				try
				{
					if (dict.ContainsKey("row_guid"))
					{
						// The Guid is created up front but only written when row_guid is empty.
						Guid g = Guid.NewGuid();
						cur_val = dict["row_guid"].GetValue(obj, null);
						// An empty row_guid is stored as a Guid when the field's DbType is Guid,
						// otherwise as its string form.
						if (CFuncs.ToGuid(cur_val) == Guid.Empty)
						{
							//assign new id
							if (info.Fields["row_guid"].DataType == DbType.Guid)
								dict["row_guid"].SetValue(obj, g, null);
							else
								dict["row_guid"].SetValue(obj, g.ToString(), null);
						}
					}
				}
				catch { }

				//primary keys
				if (info.PrimaryKey.Count == 1)
				{
					// Only single-column keys are filled, by property name taken from the key's
					// FieldName; composite keys are left as they are.
					string id_prop = info.PrimaryKey[0].FieldName;
					// This flag also controls error handling: exceptions are swallowed unless a
					// new id was produced, in which case they are rethrown to the caller.
					bool b_do_update = false;
					try
					{
						cur_val = dict[id_prop].GetValue(obj, null);
						// When the key has no data type of its own, it is copied from the field
						// metadata; this changes the shared metadata, so later calls skip this
						// step.
						if (!info.PrimaryKey[0].IsDataTypeSpecified)
						{
							DbType dbType = info.Fields[info.PrimaryKey[0].FieldName].DataType;
							info.PrimaryKey[0].ChangeDataType(dbType);
						}

						if (info.PrimaryKey[0].DataType == DbType.Int64 || info.PrimaryKey[0].DataType == DbType.UInt64)
						{
							if (CFuncs.ToLong(cur_val) == 0)
							{
								b_do_update = true;
								// Int64 and UInt64 keys with value 0 get the new id from CLastID
								// for this table, inside the current transaction.
								cur_val = CLastID.GetNewID(this.DbConn,this.DbTrans,info.TableName);
							}
						}
						else if (info.PrimaryKey[0].DataType == DbType.Int16 || info.PrimaryKey[0].DataType == DbType.Int32 || info.PrimaryKey[0].DataType == DbType.UInt16
							|| info.PrimaryKey[0].DataType == DbType.UInt32)
						{
							if (CFuncs.ToLong(cur_val) == 0)
							{
								b_do_update = true;
								// Smaller integer types get the same kind of id, cast to int.
								cur_val = (int)CLastID.GetNewID(this.DbConn,this.DbTrans,info.TableName);
							}
						}
						else if (info.PrimaryKey[0].DataType == DbType.Guid)
						{
							if (CFuncs.IsEmpty(CFuncs.ToGuid(cur_val)))
							{
								cur_val = Guid.NewGuid();
								b_do_update = true;
							}
						}
						else if (info.PrimaryKey[0].DataType == DbType.String)
						{
							// A string key is filled only when it is empty as a Guid and the
							// field's MaxLength is 36, the length of a hyphenated Guid string;
							// other string keys are left alone.
							if (CFuncs.IsEmpty(CFuncs.ToGuid(cur_val)))
							{
								if (info.Fields[info.PrimaryKey[0].FieldName].MaxLength == 36)
								{
									cur_val = Guid.NewGuid().ToString();
									b_do_update = true;
								}
							}
						}


						//final set
						if (b_do_update)
						{
							// Writes back only when a new key value was produced.
							dict[id_prop].SetValue(obj, cur_val, null);
						}
					}
					catch { if (b_do_update) throw; }
				}
			}
			// Always returns 0.
			return ret;
		}
	}
}
