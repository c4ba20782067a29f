/*
 * Declares the contracts for data-entry screens. IDataEntry checks, validates, saves, deletes and
 * reloads a business object through a CAdapter, and each call also takes a parameter whose meaning
 * the caller decides. IDataEntryController lets a control refresh itself and save its data against
 * a parent business object. It also reports whether the control is a child and whether it should
 * save. The two page-access interfaces declare the same create, update and delete actions per
 * module. They differ only in whether the module id is an int or a Guid.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Alnovo.DB.DataLib;
using Alnovo.DB.Interface;
using Alnovo.Security;

namespace Alnovo.ComponentModel {
    public interface IDataEntry {

        bool CanDelete(object biz_object,CAdapter ad, object parameter);

        int DeleteData(object biz_object,CAdapter ad, object parameter);

        int SaveData(object biz_object,CAdapter ad, object parameter);

        bool ValidateData(object biz_object,CAdapter ad, object parameter);

        object RefreshData(Guid id,CAdapter ad, object parameter);

    }

    public interface IDataEntryController {

        void RefreshData();

        bool SaveData(object parent_biz_object, CAdapter ad);
        object GetParentBusinessObject { get; }
        bool IsChildControl { get; set; }
        bool ShouldSaveData { get; set; }
    }

    public interface IPageAccessControl {

        void CreateNewData(int module_id, string module_res_key_prefix, string maintenance_pg);

        void UpdateData(int module_id, string module_res_key_prefix, string maintenance_pg);

        void DeleteData(int module_id, string module_res_key_prefix, string maintenance_pg);

    }
    public interface IPageAccessControl_v2 {

        void CreateNewData(Guid module_id, string module_res_key_prefix, string maintenance_pg);

        void UpdateData(Guid module_id, string module_res_key_prefix, string maintenance_pg);

        void DeleteData(Guid module_id, string module_res_key_prefix, string maintenance_pg);

    }

}
