/*
 * Base class for bit-ranged values, which Location and Field both extend. ConvertedValue turns
 * Value into text through Type.ConvertToString with TypeConfiguration, or into plain decimal when
 * there is no Type. Its setter parses the text the same way in reverse, so "42" sets 42 when there
 * is no Type.
 */
using System;

namespace ZalteVan.COMMIFNet.TestLibrary {
	//---------------------
	public abstract class TestLibValueType {
		//-------------------------------
		//-------------------------------
		//-------------------------------
		public abstract uint Value { get; set; }
		public string ConvertedValue {
			get {
				if (Type != null) return Type.ConvertToString(Value, TypeConfiguration);
				return Value.ToString();
			}
			set {
				if (Type != null) Value = Type.ConvertToUInt(value, TypeConfiguration);
				else Value = Convert.ToUInt32(value);
			}
		}
		public uint DefaultValue { get; internal set; }
		public int FromBit { get; internal set; }
		public int ToBit { get; internal set; }
		public DataType Type { get; internal set; }
		/// <summary>
		/// Holds the object that loaders obtain from Type.GetConfigurationObject. It is passed back
		/// to the same Type on every conversion.
		/// </summary>
		internal object TypeConfiguration { get; set; }
		public FieldCollection Fields { get; internal set; }
		public SelectionValue[] SelectionValues { get; internal set; }
    }
}
