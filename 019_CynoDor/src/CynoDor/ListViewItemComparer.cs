using System;
using System.ServiceModel;                      // for WCF Services
using System.Diagnostics;                       // for trace functions
using System.Reflection;                        // for binary information
using System.Collections;                       // IEnumerator is here
using System.Collections.Generic;
using System.Threading;                         // for Thread class
using System.Runtime.InteropServices;           // for COM Visible
using System.Runtime.Serialization;             // for DataContractSerializer
 
using System.Windows.Forms;                     // for thread != STA
using System.Collections.Specialized;           // for list dictionary
using System.ComponentModel;                    // for background worker
using System.IO;                                // for stream object
using System.Drawing;                           // icons
using System.Security;
 
using IxteTo;
using IxteTo.Logger;
using IxteTo.Configuration;
using IxteTo.DataFeeds;
using IxteTo.Plugins;
using IxteTo.GuidsDefinitions;
using IxteTo.QuoteExtentions;
 using CynoDor.BridaRoServiceRef;
namespace CynoDor
{	
	public class ListViewItemComparer : IComparer
	{
		private int col;
		public ListViewItemComparer() 
		{
			col = 0;
		}

		public ListViewItemComparer(int column) 
		{
			col = column;
		}

		public int Compare(object x, object y) 
		{
			return String.Compare(((ListViewItem)x).SubItems[col].Text,((ListViewItem)y).SubItems[col].Text);
		}
	}
}
