/*
 * Compares two ListView rows on one column for sorting, choosing a text, number or date comparison
 * for each column and then applying the sort order. Callers set Column, Order and ColumnModes and
 * hand the comparer to the list view, and Compare reads that state on every call.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace FensaTo.net
{

	/// <summary>
	/// このクラスは、ListViewの列クリックでSortメソッドを呼び出す度に生成する。
	/// Column、Order、Modeの各プロパティで、ソートする列、昇順・降順、比較方法を指定できる。
	/// </summary>
	public class ListViewItemComparer : IComparer
	{
		/// <summary>比較方法</summary> 
		public enum ComparerMode
		{
			String,//文字型の比較
			Integer,//整数型
			DateTime//日付時刻型の比較	
		}
		private int _column;		//ソートする列番号
		private SortOrder _order;	//昇順・降順の指定
		private ComparerMode _mode;	//ソート方法
		private ComparerMode[] _columnModes;

		//---プロパティ---

		/// <summary>ソートする列番号</summary> 
		public int Column
		{
			get
			{
				return _column;
			}
			set 
			{
				// Setting the same column again flips between Ascending and Descending, while an
				// order of None stays None.
				if (_column == value)
				{
					//以前にも同じ列でソートした場合は、列クリック時に昇順と降順を交互に切り替える
					if (_order == SortOrder.Ascending)
					{
						_order = SortOrder.Descending;
					}
					else if(_order == SortOrder.Descending)
					{
						_order = SortOrder.Ascending;
					}
				}
				_column = value; 
			}
		}

		/// <summary>昇順・降順の指定</summary> 
		public SortOrder Order
		{
			get{ return _order; }
			set{ _order = value; }
		}

		/// <summary>ソート方法</summary> 
		public ComparerMode Mode
		{
			get{ return _mode; }
			set{ _mode = value; }
		}

		/// <summary>
		/// Comparison mode for each column, indexed by column number; the property can only be
		/// written.
		/// </summary>
		public ComparerMode[] ColumnModes
		{
			set
			{
				_columnModes = value;
			}
		}
		/// <summary>コンストラクタ</summary> 
		/// <param name="col">ソートする列番号</param> 
		/// <param name="ord">昇順・降順の指定</param> 
		/// <param name="cmod">ソート方法</param> 
		public ListViewItemComparer(int col, SortOrder ord, ComparerMode cmod)
		{
			_column	= col;
			_order	= ord;
			_mode	= cmod;
		}

		/// <summary>コンストラクタ</summary> 
		/// <remarks>
		/// ListViewItemComparerのデフォルトの動作を定義する。
		/// ---デフォルトは以下のとおり---
		/// int _column = 0;	//比較対象は、ListViewItem.SubItems[0]
		/// SortOrder _order = SortOrder.Ascending;	//昇順
		/// ComparerMode _mode = ComparerMode.String;	//文字列
		/// </remarks>
		public ListViewItemComparer()
		{
			_column	= 0;
			_order	= SortOrder.Ascending;
			_mode	= ComparerMode.String;
		}

		//IComparerの必須メソッド
		/// <summary>比較処理を実装する（IComparerのメソッド）</summary> 
		public int Compare(object x, object y)
		{
			int returnVal = 0;

			ListViewItem itemX = (System.Windows.Forms.ListViewItem)x;//将x转换为 System.Windows.Forms.ListViewItem 类型
			ListViewItem itemY = (System.Windows.Forms.ListViewItem)y;//将y转换为 System.Windows.Forms.ListViewItem 类型

			// The mode is chosen again on each comparison. It is the entry for the current column
			// when ColumnModes covers it and Integer otherwise, so the mode passed to a
			// constructor is replaced here.
			if (_columnModes != null && _columnModes.Length > _column)
			{
				_mode = _columnModes[_column];
			}
			else
			{
				_mode = ComparerMode.Integer;
			}
			string sx = "";
			string sy = "";
			switch (_mode)
			{

				// A row without the column compares as the empty string.
				case ComparerMode.String:
					//比較方法：文字列
					if (itemX.SubItems.Count > _column)
					{
						sx = itemX.SubItems[_column].Text;
					}
					if (itemY.SubItems.Count > _column)
					{
						sy = itemY.SubItems[_column].Text;
					}
					returnVal = String.Compare(sx, sy);
					break;
				case ComparerMode.Integer:
					//比較方法：数値
					if (itemX.SubItems.Count > _column)
					{
						sx = itemX.SubItems[_column].Text;
					}
					if (itemY.SubItems.Count > _column)
					{

						sy = itemY.SubItems[_column].Text;

					}
					// Keeps the first run of digits, apostrophes and dots, then reads an optional
					// minutes part before an apostrophe and the trailing digits and dots as
					// seconds, and compares seconds + 60·minutes. Example: "12'34.5" gives minutes
					// 12 and seconds 34.5, so 754.5, and "3.2 km" gives 3.2. Text with no digits
					// finds no trailing number and compares as 0.
					System.Text.RegularExpressions.Regex rg1 = new System.Text.RegularExpressions.Regex(@"[\d'\.]{1,100}");
					System.Text.RegularExpressions.Match m1 =rg1.Match(sx);

					sx = m1.Value;
					
					rg1 = new System.Text.RegularExpressions.Regex(@"[\d'\.]{1,100}");
					m1 =rg1.Match(sy);
					sy = m1.Value;

					//測定開始日時のソートのための処理。分秒を切り出し.

					double m1m = 0;
					double m2m = 0;

					 rg1 = new System.Text.RegularExpressions.Regex(@"[\d]{1,100}'");
					 System.Text.RegularExpressions.Match m11 = rg1.Match(sx);
					
					 if (m11.Success == true)
					 {
						 rg1 = new System.Text.RegularExpressions.Regex(@"[\d]{1,100}");
						  m11 = rg1.Match(sx);
						 m1m = double.Parse(m11.Value);
					 }
					 
					 rg1 = new System.Text.RegularExpressions.Regex(@"[\d]{1,100}'");
					 m11 = rg1.Match(sy);
					 
					 if (m11.Success == true)
					 {
						 rg1 = new System.Text.RegularExpressions.Regex(@"[\d]{1,100}");
						 m11 = rg1.Match(sy);
						 m2m = double.Parse(m11.Value);
					 }
      
					
					rg1 = new System.Text.RegularExpressions.Regex(@"[\d\.]{1,100}$");
					m11 = rg1.Match(sx);

					if (m11.Success == true)
					{
						sx =m11.Value;
					}
					else
					{
						sx = "0";
					}

					rg1 = new System.Text.RegularExpressions.Regex(@"[\d\.]{1,100}$");
					m11 = rg1.Match(sy);

					if (m11.Success == true)
					{
						sy = m11.Value;
					}
					else
					{
						sy = "0";
					}

					// Only the sign of the difference is kept, as -1, 0 or 1.
					double rv = double.Parse(sx) + 60*m1m - (double.Parse(sy)+60*m2m);
					if (rv > 0)
					{
						returnVal = 1;
						
					}
					if (rv < 0)
					{
						returnVal = -1;
					}
					if (rv == 0)
					{
						returnVal = 0;
					}

					break;
				// Both rows must have the column, with text that DateTime.Parse accepts, or an
				// exception is raised.
				case ComparerMode.DateTime:
					//比較方法：日付時刻
					returnVal = DateTime.Compare(
						System.DateTime.Parse(itemX.SubItems[_column].Text),
						System.DateTime.Parse(itemY.SubItems[_column].Text));
					break;
			}

			//昇順と降順の指定
			if (_order == SortOrder.Descending)
			{
				// Descending negates the result, and None makes every pair compare as equal.
				returnVal = -returnVal;
			}
			else if (_order == SortOrder.None)
			{
				returnVal = 0;

			}

			return returnVal;
		}
	}
}
