using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace ZENNOLIO.Data
{
	/// <summary>
	/// 型付きデータテーブルの基底クラス。列は (列名, 型) の組で渡します。
	/// </summary>
	public class TypedTable<TRow> : DataTable, IEnumerable<TRow> where TRow : TypedRow
	{
		public TypedTable(string name, params object[] columns) : base(name)
		{
			// Takes (name, type) pairs, e.g. ("TagID", typeof(string)). An odd count makes
			// columns[i + 1] go out of range.
			for (int i = 0; i < columns.Length; i += 2)
				this.Columns.Add((string)columns[i], (Type)columns[i + 1]);
		}

		public TRow this[int index]
		{
			get { return (TRow)this.Rows[index]; }
		}

		public int Count
		{
			get { return this.Rows.Count; }
		}

		protected TRow NewTypedRow()
		{
			return (TRow)this.NewRow();
		}

		protected override Type GetRowType()
		{
			return typeof(TRow);
		}

		protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
		{
			// TRow must have a public constructor taking a DataRowBuilder, or CreateInstance
			// throws a MissingMethodException.
			return (DataRow)Activator.CreateInstance(typeof(TRow), builder);
		}

		public IEnumerator<TRow> GetEnumerator()
		{
			foreach (DataRow row in this.Rows)
				yield return (TRow)row;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	/// <summary>
	/// 型付きデータ行の基底クラス
	/// </summary>
	public class TypedRow : DataRow
	{
		public TypedRow(DataRowBuilder builder) : base(builder)
		{
		}

		protected T Get<T>(string column)
		{
			// A DBNull value fails this cast, including for T = string.
			return (T)this[column];
		}

		protected void Set(string column, object value)
		{
			this[column] = value;
		}
	}
}
