/*
 * A main-window control that holds two string dictionaries. One stores user data, reached through
 * the UserData indexer and UsersDataDictionary; the other stores UI scripts, reached through
 * get_UIScript and set_UIScript. The constructor stores the instance in
 * LyncCLRConnector.LyncPlusOrgObj, so the most recently built instance is the one kept there. Both
 * setters only insert keys that are absent, and a missing key reads back as an empty string.
 */
namespace LyncPlus
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Lync.Model;
    using Microsoft.Lync.Model.Extensibility;
    using System.Collections.Generic;

    
    public class LyncPlusOrgCtrl : LyncMainUICtrl
    {
        
        private Dictionary<String, String> m_pLyncWorkingDictionary;
        public LyncPlusOrgCtrl() : base()
        {
            Boolean bSuccess = false;
            try
            {
                InitializeComponent();
                m_pLyncWorkingDictionary = new Dictionary<string, string>();
                LyncCLRConnector.LyncPlusOrgObj = this;
                m_pUIScriptDictionary = new Dictionary<string, string>();

                this.HandleDestroyed += new System.EventHandler(this.LyncPlusOrgCtrl_HandleDestroyed);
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
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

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

        private Dictionary<String, String> m_pUIScriptDictionary;
        public virtual void OnMenuNotify()
        {

        }

        /// <summary>
        /// Returns the stored script, or an empty string when the key is absent. A null key makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        public String get_UIScript(String strKey)
        {
            String strMenuScript = "";
            if (m_pUIScriptDictionary.TryGetValue(strKey, out strMenuScript) == false)
                return ("");
            return (strMenuScript);
        }
        /// <summary>
        /// Insert-only: if the key "menu" already holds "a", then set_UIScript("menu", "b") leaves
        /// "a" in place.
        /// </summary>
        public void set_UIScript(String strKey, String strVal)
        {
            String strMenuScript = "";
            if (m_pUIScriptDictionary.TryGetValue(strKey, out strMenuScript) == false)
                m_pUIScriptDictionary[strKey] = strVal;
        }

        [System.Runtime.CompilerServices.IndexerName("UserData")]
        public String this[String strKey]
        {
            get
            {
                String strContent = "";
                if (m_pLyncWorkingDictionary.TryGetValue(strKey, out strContent) == false)
                    return ("");
                return (strContent);
            }
            // Follows the same insert-only rule as set_UIScript, so an existing value cannot be
            // replaced through the indexer.
            set
            {
                String strContent = "";
                if (m_pLyncWorkingDictionary.TryGetValue(strKey, out strContent) == false)
                    m_pLyncWorkingDictionary[strKey] = value;
            }
        }
        /// <summary>
        /// Returns the live dictionary itself. Callers can therefore overwrite or remove entries
        /// that the indexer setter will not change.
        /// </summary>
        public Dictionary<String, String> UsersDataDictionary
        {
            get
            {
                return (m_pLyncWorkingDictionary);
            }
        }
        private void InitializeComponent()
        {
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

        private void LyncPlusOrgCtrl_HandleDestroyed(object sender, EventArgs e)
        {                
            IDisposable disposable = m_pLyncWorkingDictionary as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            IDisposable disposable2 = m_pUIScriptDictionary as IDisposable;
            if (disposable2 != null)
            {
                disposable2.Dispose();
            }
        }

        /// <summary>
        /// Only the designer components are released here. The two dictionaries are left as they
        /// are.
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
