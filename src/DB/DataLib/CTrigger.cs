/*
 * Wraps a named trigger for one operation kind and dispatches its before and after callbacks
 * through two events that return an int. When no handler is attached, each Execute method returns
 * 0. A connection and transaction can be attached through DbConn and DbTrans. Clone copies the
 * name, operation and both handlers but not the connection or transaction, so a clone needs DbConn
 * and DbTrans set again.
 */
using System;
using System.Data;

namespace Alnovo.DB.DataLib
{
	public class CTrigger: ITrigger, ICloneable
	{
		private TriggerOperationEnum _operation;
		private string _name = string.Empty;

		/// <summary>
		/// IDbConnection to be used during an valid transaction.
		/// </summary>
		protected IDbConnection _db_conn = null;
		/// <summary>
		/// IDbTransaction to be used during an valid transaction.
		/// </summary>
		protected IDbTransaction _db_tx = null;

		public event TriggerExecuteBeforeHandler OnExecuteBeforeTrigger = null;
		public event TriggerExecuteAfterHandler OnExecuteAfterTrigger = null;

		public CTrigger(string trigger_name, TriggerOperationEnum trigger_operation)
		{
			this._name = trigger_name;
			this._operation = trigger_operation;
		}

		public CTrigger(string trigger_name, TriggerOperationEnum trigger_operation, TriggerExecuteAfterHandler dExecuteAfterTrigger, TriggerExecuteBeforeHandler dExecuteBeforeTrigger)
		{
			this._name = trigger_name;
			this._operation = trigger_operation;
			this.OnExecuteAfterTrigger = dExecuteAfterTrigger;
			this.OnExecuteBeforeTrigger = dExecuteBeforeTrigger;
		}

		/// <summary>
		/// Returns the before handler's result, or 0 when none is attached; if several handlers are
		/// subscribed, the multicast call returns only the last one's value.
		/// </summary>
		public int ExecuteBefore(object obj)
		{
			if(this.OnExecuteBeforeTrigger != null)
			{
				return this.OnExecuteBeforeTrigger(obj);
			}
			return 0;
		}

		/// <summary>
		/// Passes the old and new object to the after handler and returns its result, or 0 when
		/// none is attached; with several subscribers only the last return value comes back.
		/// </summary>
		public int ExecuteAfter(object old_obj, object new_obj)
		{
			if(this.OnExecuteAfterTrigger != null)
			{
				return this.OnExecuteAfterTrigger(old_obj, new_obj);
			}
			return 0;
		}

		public TriggerOperationEnum Operation
		{
			get
			{
				return _operation;
			}	
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public IDbConnection DbConn
		{
			get
			{
				return _db_conn;
			}
			set
			{
				_db_conn = value;
			}
		}

		public IDbTransaction DbTrans
		{
			get
			{
				return _db_tx;
			}
			set
			{
				_db_tx = value;
			}
		}

		#region ICloneable Members

		public object Clone()
		{
			// The constructor takes the after handler before the before handler, so the argument
			// order here matches that signature.
			CTrigger trigger = new CTrigger(_name, _operation
				, this.OnExecuteAfterTrigger
				, this.OnExecuteBeforeTrigger);
			return trigger;
		}

		#endregion
	}
}
