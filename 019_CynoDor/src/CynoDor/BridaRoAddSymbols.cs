using System;
using System.Drawing;
using System.Windows.Forms;
using BridaRoDataFeedInterop;
using CynoDor.BridaRoServiceRef;

namespace CynoDor
{
	/// <summary>
	/// Searches the server's symbols by a pattern and hands the chosen ones to the host's portfolio.
	/// </summary>
	public class BridaRoAddSymbols : Form
	{
		private int m_datafeed;
		private IqmAddingSymbol m_portfolio;
		private search_symbols m_search;
		private action m_unadvise;

		private TextBox textBox_Pattern;
		private Button button_Search;
		private ListView listView_Symbols;
		private Button button_Add;
		private Button button_Close;

		public BridaRoAddSymbols(int datafeed, IqmAddingSymbol portfolio, search_symbols search, action advise, action unadvise)
		{
			m_datafeed = datafeed;
			m_portfolio = portfolio;
			m_search = search;
			m_unadvise = unadvise;
			InitializeComponent();
			advise();
		}

		public void Unadvise()
		{
			if (null != m_unadvise)
				m_unadvise();
			m_unadvise = null;
		}

		// arrives on the data feed's output thread
		public void OnSearch(SymbolsData data)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<SymbolsData>(OnSearch), data);
				return;
			}
			listView_Symbols.BeginUpdate();
			listView_Symbols.Items.Clear();
			foreach (Symbol symbol in data.m_symbols)
			{
				ListViewItem item = new ListViewItem(new string[] { symbol.Name, symbol.Description, symbol.Exchange, symbol.SymbolType });
				item.Tag = symbol;
				listView_Symbols.Items.Add(item);
			}
			listView_Symbols.Sort();
			listView_Symbols.EndUpdate();
		}

		private void button_Search_Click(object sender, EventArgs e)
		{
			if (textBox_Pattern.Text.Trim().Length > 0)
				m_search(textBox_Pattern.Text.Trim());
		}

		private void button_Add_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in listView_Symbols.SelectedItems)
			{
				Symbol symbol = (Symbol)item.Tag;
				m_portfolio.AddSymbol(m_datafeed, symbol.Name, symbol.Root, symbol.Description, symbol.Exchange, symbol.SymbolType);
			}
		}

		private void listView_Symbols_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			listView_Symbols.ListViewItemSorter = new ListViewItemComparer(e.Column);
		}

		private void InitializeComponent()
		{
			this.textBox_Pattern = new TextBox();
			this.button_Search = new Button();
			this.listView_Symbols = new ListView();
			this.button_Add = new Button();
			this.button_Close = new Button();
			this.SuspendLayout();

			this.textBox_Pattern.Name = "textBox_Pattern";
			this.textBox_Pattern.Location = new Point(12, 12);
			this.textBox_Pattern.Size = new Size(380, 20);

			this.button_Search.Name = "button_Search";
			this.button_Search.Text = "Search";
			this.button_Search.Location = new Point(404, 10);
			this.button_Search.Size = new Size(75, 23);
			this.button_Search.Click += new EventHandler(this.button_Search_Click);

			this.listView_Symbols.Name = "listView_Symbols";
			this.listView_Symbols.Location = new Point(12, 42);
			this.listView_Symbols.Size = new Size(467, 260);
			this.listView_Symbols.View = View.Details;
			this.listView_Symbols.FullRowSelect = true;
			this.listView_Symbols.HideSelection = false;
			this.listView_Symbols.Columns.Add("Symbol", 80);
			this.listView_Symbols.Columns.Add("Description", 200);
			this.listView_Symbols.Columns.Add("Exchange", 80);
			this.listView_Symbols.Columns.Add("Type", 80);
			this.listView_Symbols.ListViewItemSorter = new ListViewItemComparer(0);
			this.listView_Symbols.ColumnClick += new ColumnClickEventHandler(this.listView_Symbols_ColumnClick);

			this.button_Add.Name = "button_Add";
			this.button_Add.Text = "Add";
			this.button_Add.Location = new Point(323, 312);
			this.button_Add.Size = new Size(75, 23);
			this.button_Add.Click += new EventHandler(this.button_Add_Click);

			this.button_Close.Name = "button_Close";
			this.button_Close.Text = "Close";
			this.button_Close.Location = new Point(404, 312);
			this.button_Close.Size = new Size(75, 23);
			this.button_Close.DialogResult = DialogResult.Cancel;

			this.AcceptButton = this.button_Search;
			this.CancelButton = this.button_Close;
			this.ClientSize = new Size(491, 347);
			this.Controls.AddRange(new Control[] { this.textBox_Pattern, this.button_Search, this.listView_Symbols, this.button_Add, this.button_Close });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "BridaRo: add symbols";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
