// Stands in for the SimpleJSON library: the leaf nodes (string, number, bool, null).
using System;
using System.Globalization;

namespace SimpleJSON
{
	public class JSONString : JSONNode
	{
		private string m_Data;

		public JSONString(string aData) { m_Data = aData; }
		public override string Value { get { return m_Data; } set { m_Data = value; } }
		public override string ToString() { return Escape(m_Data); }
	}

	public class JSONNumber : JSONNode
	{
		private double m_Data;

		public JSONNumber(double aData) { m_Data = aData; }
		public override string Value
		{
			get { return Format(m_Data); }
			set { double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out m_Data); }
		}
		public override double AsDouble { get { return m_Data; } set { m_Data = value; } }
		public override string ToString() { return Format(m_Data); }

		/// <summary>Whole numbers are written without a fraction or exponent.</summary>
		internal static string Format(double d)
		{
			if (d == Math.Floor(d) && Math.Abs(d) < 1e15)
				return ((long)d).ToString(CultureInfo.InvariantCulture);
			return d.ToString("R", CultureInfo.InvariantCulture);
		}
	}

	public class JSONBool : JSONNode
	{
		private bool m_Data;

		public JSONBool(bool aData) { m_Data = aData; }
		public override string Value { get { return m_Data ? "true" : "false"; } set { bool.TryParse(value, out m_Data); } }
		public override string ToString() { return Value; }
	}

	/// <summary>JSON null: reads as "" and compares equal to null, like a missing node.</summary>
	public class JSONNull : JSONNode
	{
		public override string ToString() { return "null"; }
	}
}
