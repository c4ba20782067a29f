/*
 * Pairs two list boxes as source and target and moves items between them on four button clicks:
 * all or only the selected items go from ListBox1 to ListBox2, and back again. The constructor
 * wires the four handlers and forces multiple selection on both boxes. Each handler changes the
 * two item collections directly and then raises OnMoveCompleted.
 */
namespace Alnovo.Controls
{
    using System.Collections.Generic;
    using System;
    using System.Web;
    using System.Web.UI.WebControls;


    public class CListBoxItemMover
    {
        protected ListBox ListBox1;
        protected ListBox ListBox2;

        /// <summary>
        /// Raised after every move with a null sender and null EventArgs, so handlers must not read
        /// either argument.
        /// </summary>
        public event EventHandler OnMoveCompleted = null;

        public CListBoxItemMover(ListBox listbox1, ListBox listbox2, Button btn_select_all, Button btn_select_one,
                Button btn_remove_one, Button btn_remove_all)
        {
            this.ListBox1 = listbox1;
            this.ListBox2 = listbox2;

            listbox1.SelectionMode = ListSelectionMode.Multiple;
            listbox2.SelectionMode = ListSelectionMode.Multiple;

            btn_remove_all.Click += new EventHandler(btn_remove_all_Click);
            btn_remove_one.Click += new EventHandler(btn_remove_one_Click);
            btn_select_all.Click += new EventHandler(btn_select_all_Click);
            btn_select_one.Click += new EventHandler(btn_select_one_Click);
        }

        public void btn_select_all_Click(object sender, EventArgs e)
        {
            int i;
            for (i = 0; i < ListBox1.Items.Count; i++)
            {
                // Adds every item with no duplicate check, unlike the selected-item handlers, then
                // empties ListBox1 in one step after the loop so the indexes stay valid while
                // copying.
                ListBox2.Items.Add(ListBox1.Items[i]);
            }
            ListBox1.Items.Clear();

            if (OnMoveCompleted != null)
            {
                OnMoveCompleted(null, null);
            }
        }

        /// <summary>
        /// Moves the selected items of listbox1 into listbox2 (items already in listbox2 are not added twice),
        /// then deletes them from listbox1.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btn_select_one_Click(object sender, EventArgs e)
        {
            List<string> arr = new List<string>();

            for (int i = 0; i < ListBox1.Items.Count; i++)
            {
                if (ListBox1.Items[i].Selected)
                {
                    if (ListBox2.Items.FindByValue(ListBox1.Items[i].Value) == null)
                    {
                        ListBox2.Items.Add(ListBox1.Items[i]);
                    }
                    arr.Add(ListBox1.Items[i].Value);
                }
            }


            // Removal runs in a second pass by value because deleting inside the first loop would
            // shift the indexes and skip the item that follows; FindByValue removes the first item
            // holding each value.
            for (int i = 0; i < arr.Count; i++)
            {
                ListBox1.Items.Remove(ListBox1.Items.FindByValue(arr[i]));
            }

            if (OnMoveCompleted != null)
            {
                OnMoveCompleted(null, null);
            }

            
        }



        public void btn_remove_one_Click(object sender, EventArgs e)
        {
            List<string> arr = new List<string>();

            for (int i = 0; i < ListBox2.Items.Count; i++)
            {
                if (ListBox2.Items[i].Selected)
                {
                    // This mirrors btn_select_one_Click in the other direction: an item whose
                    // value ListBox1 already holds is not added again but is still removed from
                    // ListBox2.
                    if( ListBox1.Items.FindByValue(ListBox2.Items[i].Value) == null )
                    {
                        ListBox1.Items.Add(ListBox2.Items[i]);
                    }
                    arr.Add(ListBox2.Items[i].Value);
                }
            }


            for (int i = 0; i < arr.Count; i++)
            {
                ListBox2.Items.Remove(ListBox2.Items.FindByValue(arr[i]));
            }

            if (OnMoveCompleted != null)
            {
                OnMoveCompleted(null, null);
            }
        }

        public void btn_remove_all_Click(object sender, EventArgs e)
        {
            int i;
            for (i = 0; i < ListBox2.Items.Count; i++)
            {
                // Like btn_select_all_Click, this copies back without a duplicate check, so values
                // already in ListBox1 can appear twice.
                ListBox1.Items.Add(ListBox2.Items[i]);
            }
            ListBox2.Items.Clear();

            
            if (OnMoveCompleted != null)
            {
                OnMoveCompleted(null, null);
            }
        }
    }
}
