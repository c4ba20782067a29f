/*
 * Declares the contracts for editing and loading data. They cover tracking unsaved changes with
 * save and undo, refreshing in place or from a CAdapter into a list, and turning a query parameter
 * object into a where clause string. They also cover new, open and delete actions on selected
 * items and a Guid record property.
 */
using System;
using System.Collections.Generic;

using Alnovo.DB.DataLib;
using System.Collections;

namespace Alnovo.DB.Interface {
    public interface ISaveData {

        bool IsDirty { get; }

        bool Save(bool continue_enter_data, bool prompt_successful_saved_msg);

        void UndoChanges();
    }

    public interface IRefreshData {

        void RefreshData();
    }

    public interface IRefreshDataFromDb {

        IList RefreshData(CAdapter ad);
    }

    /// <summary>
    /// The query values that an IComposeWhereClause turns into a where clause.
    /// </summary>
    public interface IQueryParam {
    }

    public interface IComposeWhereClause {

        string ComposeWhereClause(IQueryParam param_obj);
    }

    public interface IEntryItem {

        void NewItem();

        void OpenSelectedItem();

        void DeleteSelectedItem();
    }

    public interface IRecordGuid {

        Guid _record_unique_id { get; set; }
    }
}
