/*
 * Parses a server version response made of '|' separated entries of the form
 * name,serverVersion[,state]. For each entry, a ComponentInfo reads the matching local file
 * version under the install directory and compares it with the server version. Its isNeedUpdata
 * code turns the state and the comparison into a number from 0 to 3. ComponentInfos collects the
 * entries, clears VerCheckIsPass for codes 1 and 2, sets IsShowDialog for any nonzero code, and
 * builds CallArgs from the named entries. setComponetInfo is the only method that fills these
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows.Forms;
using Microsoft.Win32;
namespace Fenvivia
{
    public class ComponentInfos : IEnumerable<ComponentInfo>
    {
        private List<ComponentInfo> ComponentInfos_ = new List<ComponentInfo>();
        /// <summary>
        /// Starts true and is only ever set to false, so a single failing entry fails the whole
        /// check.
        /// </summary>
        private bool verCheckIsPass = true;
        private bool isShowDialog = false;
        private string callArgs_ = "";
        /// <summary>
        /// 是否檢查通過
        /// </summary>
        public bool VerCheckIsPass
        {
            get { return verCheckIsPass; }
        }
        public bool IsShowDialog
        {
            get { return isShowDialog; }
        }
        public string CallArgs
        {
            get { return callArgs_; }
        }
        public void setComponetInfo(string httpRespose)
        {
            string[] strCom = httpRespose.Split('|');
            for (int i = 0; i < strCom.Length; i++)
            {
                ComponentInfo componet = new ComponentInfo();
                componet.setNameAndVer(strCom[i]);
                // Codes 1 and 2 fail the check, while code 3 only causes the dialog to be shown.
                if (componet.isNeedUpdata == 1 || componet.isNeedUpdata == 2)
                {
                    this.verCheckIsPass = false;
                }
                else
                {
                    this.verCheckIsPass = this.verCheckIsPass;
                }
                if (componet.isNeedUpdata != 0)
                {
                    this.isShowDialog = true;
                }
                ComponentInfos_.Add(componet);
                // Entries whose name failed to parse or was empty are kept in the list but left
                // out of CallArgs.
                if (!string.IsNullOrEmpty(componet.strComponentName))
                {
                    System.Text.StringBuilder o = new System.Text.StringBuilder();
                    o.Append(componet.strComponentName + ",");
                    o.Append(componet.LocalVer + ",");
                    o.Append(componet.ServerVer + ",");
                    o.Append(componet.isNeedUpdata + ",");
                    o.Append(componet.downloadLink);

                    if (string.IsNullOrEmpty(callArgs_))
                    {
                        callArgs_ += o.ToString();
                    }
                    else
                    {
                        callArgs_ = callArgs_ + "|" + o.ToString();
                    }

                }
            }
            // The fixed address is appended after '@' even when no entry was named, so CallArgs is
            // never empty after this call.
            callArgs_ = callArgs_ + "@https://update.example/";

        }

        #region IEnumerable<ComponentInfo> Members

        IEnumerator<ComponentInfo> IEnumerable<ComponentInfo>.GetEnumerator()
        {
            return ComponentInfos_.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return ComponentInfos_.GetEnumerator();
        }

        #endregion
    }
    public class ComponentInfo
    {

        enuComponentName componetName;
        private string _localVer;
        private string _serverVer;
        private int _compareResult;//0 一樣新,1本機比較新,-1 server比較新
        /// <summary>
        /// Resolved once per instance, and the component file names are appended to it directly, so
        /// the stored directory must end with a backslash.
        /// </summary>
        string MCPath = ReadMCPath();
        /// <summary>
        /// Falls back to the default path when the key or its RootDirectory value is missing.
        /// </summary>
        private static string ReadMCPath()
        {
            const string defaultPath = @"C:\Program Files\IxteTo\TallaLio MultiCharts\";
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\IxteTo\TallaLio MultiCharts"))
            {
                return key == null ? defaultPath : key.GetValue("RootDirectory", defaultPath).ToString();
            }
        }
        /// <summary>
        /// The state from the optional third field, left at 0 when that field is absent or is not
        /// an integer.
        /// </summary>
        int Updatastate_ = 0;
        public string LocalVer
        {
            get { return _localVer; }
        }

        public string ServerVer
        {
            get { return _serverVer; }
        }
        /// <summary>
        /// State 0 with a newer server version gives 3, and state 1 with a newer server version
        /// gives 1. Any other state gives 2 when the local version is newer. Every other
        /// combination gives 0. For example, state 2 with local 1.3 and server 1.2 yields compare
        /// result 1 and therefore code 2.
        /// </summary>
        public int isNeedUpdata
        {
            get
            {
                int returnVar = 0;
                if (this.Updatastate_ == 0)
                {
                    switch (this._compareResult)
                    {
                        case -1:
                            returnVar = 3;
                            break;
                        case 0:
                        case 1:
                            returnVar = 0;
                            break;
                    }


                }
                else if (this.Updatastate_ == 1)
                {
                    switch (this._compareResult)
                    {
                        case -1:
                            returnVar = 1;
                            break;
                        case 0:
                        case 1:
                            returnVar = 0;
                            break;
                    }
                }
                else
                {
                    switch (this._compareResult)
                    {
                        case 1:
                            returnVar = 2;
                            break;
                        case -1:
                        case 0:

                            returnVar = 0;
                            break;
                    }
                }

                return returnVar;
            }
        }
        public string strComponentName = "";
        public string downloadLink = "";
        public void setNameAndVer(string sVer)
        {
            try
            {
                string[] vString = sVer.Split(',');
                if (vString.Length < 2)
                {
                    this._serverVer = "0.0.0.0";
                    this.Updatastate_ = 0;
                }
                else
                {
                    this._serverVer = vString[1].Trim();
                    // On a failed parse TryParse writes 0, so a malformed state behaves like state
                    // 0.
                    if (vString.Length > 2)
                        int.TryParse(vString[2].Trim(), out Updatastate_);
                }

                // An entry with an empty name never reads a local version, so its compare result
                // stays 0.
                if (!string.IsNullOrEmpty(vString[0]))
                {
                    // Enum.Parse is case-sensitive and also accepts numeric text. An unknown name
                    // throws into the catch with no display name set, so the compare result stays
                    // 0. A number outside MC, BK and DF matches no case and leaves the local
                    // version null, and CompareVer then throws with the same result.
                    componetName = (enuComponentName)Enum.Parse(typeof(enuComponentName), vString[0].Trim());
                    switch (componetName)
                    {
                        case enuComponentName.MC:
                            strComponentName = "主程式";
                            // A missing file makes GetVersionInfo throw, and a null ProductVersion
                            // makes CompareVer throw. Either way the catch below marks the named
                            // component as older than the server.
                            this._localVer = FileVersionInfo.GetVersionInfo(this.MCPath + "TallaLio MultiCharts.exe").ProductVersion;
                            this.downloadLink = "http://downloads.example/HuaNanmulticharts.zip";

                            break;
                        case enuComponentName.DF:
                            strComponentName = "行情元件";
                            this._localVer = FileVersionInfo.GetVersionInfo(this.MCPath + @"Datafeeds\Fenvivia\kwTallaLio.dll").ProductVersion;
                            this.downloadLink = "http://downloads.example/HuaNanmultichartsdatafeed.zip";
                            break;
                        case enuComponentName.BK:
                            strComponentName = "下單元件";
                            this._localVer = FileVersionInfo.GetVersionInfo(this.MCPath + "TallaLioMCTP.dll").ProductVersion;
                            this.downloadLink = "http://downloads.example/HuaNanmultichartsbroker.zip";
                            break;

                    }
                    this._compareResult = CompareVer();
                }
            }
            catch (Exception)
            {
                // a named component whose local version cannot be read or compared is offered the update
                if (!string.IsNullOrEmpty(strComponentName))
                    this._compareResult = -1;
            }
        }
        //返回值0 一樣新1是自已新,-1 server 上新
        int CompareVer()
        {
            string[] server, local;
            server = this.ServerVer.Split('.');
            local = this.LocalVer.Split('.');

            int returnVar = 0;
            for (int i = 0; i < server.Length && i < local.Length; i++)
            {
                returnVar = int.Parse(local[i].Trim()).CompareTo(int.Parse(server[i].Trim()));
                if (returnVar != 0)
                    break;
            }
            return returnVar;
        }
    }
}
