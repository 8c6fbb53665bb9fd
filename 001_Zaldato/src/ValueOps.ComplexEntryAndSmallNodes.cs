using System;

public partial class ValueOps
{
	private sealed partial class ComplexEntry : AccessorBase
	{
		public static StackValue Add(StackValue left, StackValue right, bool overflowCheck, bool unsignedOperands)
		{
			StackValue first = left;
			if (unsignedOperands)
			{
				first = left.Self();
			}
			double leftValue = first.ToDouble();
			StackValue second = right;
			if (unsignedOperands)
			{
				second = right.Self();
			}
			double rightValue = second.ToDouble();
			double sum = leftValue + rightValue;
			return new ComplexEntry(sum);
		}
		public override long ToInt64()
		{
			// The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
			return (long)this.doubleValue;
		}
		public override StackValue Clone()
		{
			return new ComplexEntry(this.doubleValue);
		}
		public override float AsSingle()
		{
			return (float)this.doubleValue;
		}
		public override void SetValue(object obj)
		{
			// This is an unboxing cast, so only a boxed double is accepted. A boxed int throws
			// InvalidCastException, and null throws NullReferenceException.
			this.doubleValue = (double)obj;
		}
		public override uint AsUInt32()
		{
			return (uint)this.doubleValue;
		}
		public override object GetValue()
		{
			return this.doubleValue;
		}
		public override double ToDouble()
		{
			return this.doubleValue;
		}
		public static StackValue Negate(StackValue operand)
		{
			double value = operand.ToDouble();
			return new ComplexEntry(-value);
		}
		public override byte ToByte()
		{
			return (byte)this.doubleValue;
		}
		/// <summary>
		/// The division uses floating-point rules, so a zero divisor does not throw. 1.0 / 0 gives
		/// positive infinity, and 0 / 0 gives NaN.
		/// </summary>
		public static StackValue Divide(StackValue left, StackValue right, bool unsignedOperands)
		{
			StackValue first = left;
			if (unsignedOperands)
			{
				first = first.Self();
			}
			double dividend = first.ToDouble();
			StackValue second;
			if (!unsignedOperands)
			{
				second = right;
			}
			else
			{
				second = right.Self();
			}
			double divisor = second.ToDouble();
			double quotient = dividend / divisor;
			return new ComplexEntry(quotient);
		}
		public override bool ToBoolean()
		{
			// Convert.ToBoolean(double) tests the value against zero, so 0.0 gives false and any
			// other value, NaN included, gives true.
			return System.Convert.ToBoolean(this.doubleValue);
		}
		public override IntPtr ToIntPtr()
		{
			long value;
			// In a 32-bit process the IntPtr constructor throws OverflowException for a long
			// outside the int range. The value is first narrowed to int so that it always fits.
			if (IntPtr.Size != 4)
			{
				value = (long)this.doubleValue;
			}
			else
			{
				value = (long)((int)this.doubleValue);
			}
			return new IntPtr(value);
		}
		public override UIntPtr AsNativeUInt()
		{
			ulong value;
			// On 32-bit the value is narrowed to uint first, for the same reason as ToIntPtr:
			// UIntPtr rejects larger ulongs there.
			if (IntPtr.Size != 4)
			{
				value = (ulong)this.doubleValue;
			}
			else
			{
				value = (ulong)((uint)this.doubleValue);
			}
			return new UIntPtr(value);
		}
		public override TypeCode GetTypeCode()
		{
			return TypeCode.Double;
		}
		public override ulong ToUInt64()
		{
			return (ulong)this.doubleValue;
		}
		public override ushort AsUInt16()
		{
			return (ushort)this.doubleValue;
		}
		public override sbyte ToSByte()
		{
			return (sbyte)this.doubleValue;
		}
		public override int AsInt32()
		{
			return (int)this.doubleValue;
		}
		public static StackValue Multiply(StackValue left, StackValue right, bool overflowCheck, bool unsignedOperands)
		{
			StackValue first = left;
			if (unsignedOperands)
			{
				first = left.Self();
			}
			double leftValue = first.ToDouble();
			StackValue second;
			if (!unsignedOperands)
			{
				second = right;
			}
			else
			{
				second = right.Self();
			}
			double rightValue = second.ToDouble();
			double result = leftValue * rightValue;
			return new ComplexEntry(result);
		}
		public ComplexEntry(double value)
		{
			this.doubleValue = value;
		}
	}
	private sealed partial class StringOperand : AccessorBase
	{
		/// <summary>
		/// Null is kept as null and is not turned into text.
		/// </summary>
		private string text;
		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
		public override void SetValue(object obj)
		{
			// Any non-null object is stored as its Convert.ToString form, so a boxed number
			// becomes its string representation.
			this.text = obj == null ? null : Convert.ToString(obj);
		}
		public override StackValue Clone()
		{
			return new StringOperand(this.text);
		}
		public override string ToString()
		{
			return this.text;
		}
		public override Type GetNativeType()
		{
			return typeof(string);
		}
		public override object GetValue()
		{
			return this.text;
		}
		public override bool ToBoolean()
		{
			// This is true whenever text is non-null, whatever its content.
			return this.text != null;
		}
	}
	private sealed partial class Int16Node : StackValue
	{
		private short value;
		public override StackValue Clone()
		{
			return new Int16Node(this.value);
		}
		public override int AsInt32()
		{
			return (int)this.value;
		}
		public override byte ToByte()
		{
			// Casting a negative short keeps only the low byte, so -1 gives 255.
			return (byte)this.value;
		}
		public override uint AsUInt32()
		{
			// A negative short is sign-extended, so -1 gives 4294967295.
			return (uint)this.value;
		}
		public override void SetValue(object obj)
		{
			this.value = Convert.ToInt16(obj);
		}
		public override short AsInt16()
		{
			return this.value;
		}
		public override ushort AsUInt16()
		{
			return (ushort)this.value;
		}
		public override object GetValue()
		{
			return this.value;
		}
		/// <summary>
		/// Widening keeps the sign, so -5 becomes an Int32Value of -5.
		/// </summary>
		public override AccessorBase Unwrap()
		{
			int result = this.AsInt32();
			return new Int32Value(result);
		}
		public override sbyte ToSByte()
		{
			return (sbyte)this.value;
		}
	}
	private sealed class UInt16Node : StackValue
	{
		private ushort value;
		public override short AsInt16()
		{
			// Values above short.MaxValue wrap, so 65535 gives -1.
			return (short)this.value;
		}
		public override sbyte ToSByte()
		{
			return (sbyte)this.value;
		}
		public override StackValue Clone()
		{
			return new UInt16Node(this.value);
		}
		public override object GetValue()
		{
			return this.value;
		}
		public override int AsInt32()
		{
			return (int)this.value;
		}
		public override ushort AsUInt16()
		{
			return this.value;
		}
		public override Type GetNativeType()
		{
			return typeof(ushort);
		}
		public override byte ToByte()
		{
			return (byte)this.value;
		}
		public override AccessorBase Unwrap()
		{
			// A ushort is zero-extended, so 65535 stays 65535 in the Int32Value.
			int result = this.AsInt32();
			return new Int32Value(result);
		}
		public override void SetValue(object obj)
		{
			this.value = Convert.ToUInt16(obj);
		}
		public override uint AsUInt32()
		{
			return (uint)this.value;
		}
		public UInt16Node(ushort value)
		{
			this.value = value;
		}
	}
	private sealed partial class BoolNode : StackValue
	{
		private bool value;
		public override object GetValue()
		{
			return this.value;
		}
		public override StackValue Clone()
		{
			return new BoolNode(this.value);
		}
		public override void SetValue(object obj)
		{
			this.value = Convert.ToBoolean(obj);
		}
		public override AccessorBase Unwrap()
		{
			int result = this.AsInt32();
			return new Int32Value(result);
		}
		/// <summary>
		/// This maps true to 1 and false to 0, and Unwrap relies on that mapping to build its
		/// Int32Value.
		/// </summary>
		public override int AsInt32()
		{
			if (this.value)
			{
				return 1;
			}
			return 0;
		}
	}
	private sealed partial class CharNode : StackValue
	{
		private char value;
		public override sbyte ToSByte()
		{
			// The cast keeps the low byte as signed, so a char with code 200 gives -56.
			return (sbyte)this.value;
		}
		public override ushort AsUInt16()
		{
			return this.value;
		}
		public override object GetValue()
		{
			return this.value;
		}
		public override AccessorBase Unwrap()
		{
			int result = this.AsInt32();
			return new Int32Value(result);
		}
		public override StackValue Clone()
		{
			return new CharNode(this.value);
		}
		public override byte ToByte()
		{
			return (byte)this.value;
		}
		public override uint AsUInt32()
		{
			return (uint)this.value;
		}
		public override int AsInt32()
		{
			return (int)this.value;
		}
		public override short AsInt16()
		{
			return (short)this.value;
		}
		public override void SetValue(object obj)
		{
			// Convert.ToChar throws FormatException for a string whose length is not exactly one.
			this.value = Convert.ToChar(obj);
		}
	}
	private sealed partial class ByteNode : StackValue
	{
		private byte value;
		public override object GetValue()
		{
			return this.value;
		}
		public override StackValue Clone()
		{
			return new ByteNode(this.value);
		}
		public override int AsInt32()
		{
			return (int)this.value;
		}
		public override AccessorBase Unwrap()
		{
			int result = this.AsInt32();
			return new Int32Value(result);
		}
		public override byte ToByte()
		{
			return this.value;
		}
		public override ushort AsUInt16()
		{
			return (ushort)this.value;
		}
		public override uint AsUInt32()
		{
			return (uint)this.value;
		}
		public override sbyte ToSByte()
		{
			// Values above 127 wrap, so 200 gives -56.
			return (sbyte)this.value;
		}
		public override short AsInt16()
		{
			return (short)this.value;
		}
		public override void SetValue(object obj)
		{
			// Convert.ToByte throws OverflowException for numbers outside 0..255.
			this.value = Convert.ToByte(obj);
		}
	}
	private sealed partial class SByteNode : StackValue
	{
		private sbyte value;
		public override byte ToByte()
		{
			// A negative sbyte wraps, so -1 gives 255.
			return (byte)this.value;
		}
		public override StackValue Clone()
		{
			return new SByteNode(this.value);
		}
		public override object GetValue()
		{
			return this.value;
		}
		public override void SetValue(object obj)
		{
			this.value = Convert.ToSByte(obj);
		}
		public override ushort AsUInt16()
		{
			// A negative sbyte is sign-extended before it becomes unsigned, so -1 gives 65535.
			return (ushort)this.value;
		}
		public override short AsInt16()
		{
			return (short)this.value;
		}
		public override AccessorBase Unwrap()
		{
			int result = this.AsInt32();
			return new Int32Value(result);
		}
		public override uint AsUInt32()
		{
			// Likewise, -1 gives 4294967295.
			return (uint)this.value;
		}
		public override Type GetNativeType()
		{
			return typeof(sbyte);
		}
		public override sbyte ToSByte()
		{
			return this.value;
		}
		public override int AsInt32()
		{
			return (int)this.value;
		}
	}
	private sealed class UInt32Node : StackValue
	{
		private uint value;
		public override uint AsUInt32()
		{
			return this.value;
		}
		public override sbyte ToSByte()
		{
			return (sbyte)this.value;
		}
		public override int AsInt32()
		{
			// Values above int.MaxValue wrap, so 3000000000 gives -1294967296.
			return (int)this.value;
		}
		public override short AsInt16()
		{
			return (short)this.value;
		}
		/// <summary>
		/// Through AsInt32, the same wrap applies here, so 4294967295 becomes an Int32Value of -1.
		/// </summary>
		public override AccessorBase Unwrap()
		{
			int result = this.AsInt32();
			return new Int32Value(result);
		}
		public override Type GetNativeType()
		{
			return typeof(uint);
		}
		public override void SetValue(object obj)
		{
			this.value = Convert.ToUInt32(obj);
		}
		public override byte ToByte()
		{
			return (byte)this.value;
		}
		public override StackValue Clone()
		{
			return new UInt32Node(this.value);
		}
		public override object GetValue()
		{
			return this.value;
		}
		public override ushort AsUInt16()
		{
			return (ushort)this.value;
		}
		public UInt32Node(uint value)
		{
			this.value = value;
		}
	}
	private sealed partial class UInt64Node : StackValue
	{
		private ulong value;
		public override byte ToByte()
		{
			return (byte)this.value;
		}
		public override short AsInt16()
		{
			return (short)this.value;
		}
		public override sbyte ToSByte()
		{
			return (sbyte)this.value;
		}
		public override int AsInt32()
		{
			return (int)this.value;
		}
		public override ushort AsUInt16()
		{
			return (ushort)this.value;
		}
		/// <summary>
		/// The ulong is reinterpreted as a long through ToInt64, so ulong.MaxValue becomes -1 in
		/// the BranchOperands.
		/// </summary>
		public override AccessorBase Unwrap()
		{
			long result = this.ToInt64();
			return new BranchOperands(result);
		}
		public override void SetValue(object obj)
		{
			// Convert.ToUInt64 throws OverflowException for negative inputs such as -1.
			this.value = Convert.ToUInt64(obj);
		}
		public override ulong ToUInt64()
		{
			return this.value;
		}
		public override StackValue Clone()
		{
			return new UInt64Node(this.value);
		}
		public override long ToInt64()
		{
			return (long)this.value;
		}
		public override object GetValue()
		{
			return this.value;
		}
		public override uint AsUInt32()
		{
			return (uint)this.value;
		}
	}
	private sealed class NullEntry : AccessorBase
	{
		/// <summary>
		/// This holds any reference, including null, without conversion.
		/// </summary>
		private object value;
		public override object GetValue()
		{
			return this.value;
		}
		public override void SetValue(object obj)
		{
			this.value = obj;
		}
		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
		public override StackValue Clone()
		{
			return new NullEntry(this.value);
		}
		/// <summary>
		/// The two GetValue results are compared by reference, not by Equals. The code yields 32
		/// when both are the same reference (two nulls included), 4 when right is non-null and
		/// differs from left, and 64 when right is null but left is not.
		/// </summary>
		public static StackValue Compare(StackValue left, StackValue right)
		{
			object leftValue = left.GetValue();
			object rightValue = right.GetValue();
			int result;
			if (leftValue == rightValue)
			{
				result = 32;
			}
			else if (rightValue != null)
			{
				result = 4;
			}
			else
			{
				result = 64;
			}
			return new Int32Value(result);
		}
		public override bool ToBoolean()
		{
			// This is true for any non-null reference.
			return this.value != null;
		}
		public override Type GetNativeType()
		{
			return typeof(object);
		}
		public NullEntry(object value)
		{
			this.value = value;
		}
	}
	private sealed partial class ConvertedVariant : AccessorBase
	{
		/// <summary>
		/// This holds the StackValue built from boxedValue, and conversion calls are forwarded to
		/// it.
		/// </summary>
		private StackValue converted;
		private Type targetType;
		private object boxedValue;
		public override void SetValue(object obj)
		{
			// The raw object and its converted StackValue are both replaced here, so forwarded
			// reads such as ToSByte always reflect the latest SetValue.
			this.boxedValue = obj;
			this.converted = FromObject(obj);
		}
		public override sbyte ToSByte()
		{
			return this.converted.ToSByte();
		}
	}
}
