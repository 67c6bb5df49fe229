// Stand-in for DevExpress.XtraEditors.CheckButton, which no registry here serves: a toggle
// button that flips its state and raises CheckedChanged on each click.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class CheckButton : Button
    {
        public event EventHandler CheckedChanged;

        public bool Checked { get; private set; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Checked = !Checked;
            if (CheckedChanged != null) CheckedChanged(this, e);
        }
    }
}
