/*
 * Edits a caller-supplied map from module name to a new-key flag. The map fills the checklist when
 * the form loads, and OK writes each check state back into that same dictionary instance. NewOrOld
 * must therefore be set before the form is shown, since it is read only in Load.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GarbeLia.MDIFrom
{
    /// <summary>
    /// key设置: one row per module, checked = new key, unchecked = old key
    /// </summary>
    public class FrmKeySet : Form
    {
        public Dictionary<string, bool> NewOrOld { get; set; }
        public CheckedListBox lstKey = new CheckedListBox { Location = new Point(12, 30), Size = new Size(236, 150), CheckOnClick = true };
        public Button btnOK = new Button { Text = "确定", Location = new Point(92, 190) };
        public Button btnCancel = new Button { Text = "取消", Location = new Point(173, 190), DialogResult = DialogResult.Cancel };

        public FrmKeySet()
        {
            Text = "key设置";
            ClientSize = new Size(260, 225);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { new Label { Text = "勾选的模块使用新key", Location = new Point(12, 9), AutoSize = true }, lstKey, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            btnOK.Click += BtnOK_Click;
            Load += delegate
            {
                // A null map gives an empty list; items appear in the dictionary's enumeration
                // order.
                foreach (var item in NewOrOld ?? new Dictionary<string, bool>())
                    lstKey.Items.Add(item.Key, item.Value);
            };
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            // The items are the dictionary's own keys, so writing by key updates existing entries
            // and adds none. Cancel skips this loop and leaves the map as it was.
            for (int i = 0; i < lstKey.Items.Count; i++)
                NewOrOld[(string)lstKey.Items[i]] = lstKey.GetItemChecked(i);
            DialogResult = DialogResult.OK;
        }
    }
}
