/*
 * An otherwise empty user control whose only setup is font-based auto-scaling. If
 * InitializeComponent throws, the partly built control is disposed. Its Dispose releases designer
 * components only on explicit disposal and always calls the base Dispose.
 */
namespace LyncPlus
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Lync.Model;
    using Microsoft.Lync.Model.Conversation;
    using Microsoft.Lync.Model.Extensibility;
    using TangramCLR;

    public class LyncPlusBottomCtrl : System.Windows.Forms.UserControl
    {

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// bSuccess stays false only if InitializeComponent throws. In that case the finally
        /// disposes the control before the exception leaves the constructor.
        /// </summary>
        public LyncPlusBottomCtrl() : base()
        {
            Boolean bSuccess = false;
            try
            {

                InitializeComponent();

                bSuccess = true;
            }
            finally
            {
                if (!bSuccess)
                {
                    base.Dispose(true);
                }
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        private void DisposeComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

        /// <summary>
        /// When disposing is false, only the base class runs, because the components container is
        /// managed state.
        /// </summary>
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeComponents();

                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
