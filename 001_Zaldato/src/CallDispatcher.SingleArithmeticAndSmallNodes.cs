/*
 * Holds the typed value nodes that CallDispatcher keeps on its evaluation stack: float and double
 * nodes with static arithmetic and comparison helpers, plus string, 16-bit integer, bool, char and
 * byte nodes built around one field each. Each node answers the conversion accessors from its own
 * field with plain C# casts, and Assign overwrites that field from a boxed object. Copy builds a
 * new node of the same class that holds the same value. The binary helpers can unwrap both
 * operands first, read them through AsSingle or AsDouble, and return a new node. Comparisons
 * encode their outcome as an integer flag wrapped in a BinaryFactory node.
 */
using System;

public partial class CallDispatcher
{
	private sealed partial class SingleValue : CallDispatcher.AccessorBase
	{
		/// <summary>
		/// Reads both operands as float, unwrapping each first when unwrap is true, and reports a
		/// flag: 4 when they are equal, 64 when left is greater, and 1 otherwise. Any comparison
		/// with NaN is false, so a NaN operand falls through to the last branch. For example, 2f
		/// against NaN yields 1, the same as less-than.
		/// </summary>
		public static CallDispatcher.StackValue Compare(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			float x = first.AsSingle();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			float y = second.AsSingle();
			int result;
			if (x == y)
			{
				result = 4;
			}
			else if (x > y)
			{
				result = 64;
			}
			else
			{
				result = 1;
			}
			return new CallDispatcher.BinaryFactory(result);
		}

		/// <summary>
		/// Casts truncate toward zero for values in range, so 3.9f gives 3 and -2.5f gives -2 in
		/// the signed accessors below.
		/// </summary>
		public override uint AsUInt32()
		{
			return (uint)this.singleValue;
		}

		public override object GetRawValue()
		{
			return this.singleValue;
		}

		/// <summary>
		/// Single-precision arithmetic never throws. Overflow produces infinity, so 3e38f * 10f
		/// gives positive infinity.
		/// </summary>
		public static CallDispatcher.StackValue Multiply(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool checkOverflow, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			float x = first.AsSingle();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			float y = second.AsSingle();
			return new CallDispatcher.SingleValue(x * y);
		}

		public override System.TypeCode GetTypeCode()
		{
			return System.TypeCode.Single;
		}

		/// <summary>
		/// Unlike the binary helpers, negation reads value.AsSingle() directly and does not unwrap
		/// the operand first.
		/// </summary>
		public static CallDispatcher.StackValue Negate(CallDispatcher.StackValue value)
		{
			return new CallDispatcher.SingleValue(-value.AsSingle());
		}

		/// <summary>
		/// Convert.ToSingle accepts any IConvertible, such as a boxed int or a numeric string, and
		/// maps null to 0.
		/// </summary>
		public override void Assign(object value)
		{
			this.singleValue = System.Convert.ToSingle(value);
		}

		public override ushort AsUInt16()
		{
			return (ushort)this.singleValue;
		}

		public override byte AsByte()
		{
			return (byte)this.singleValue;
		}

		public static CallDispatcher.StackValue Add(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool checkOverflow, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			float x = first.AsSingle();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			float y = second.AsSingle();
			return new CallDispatcher.SingleValue(x + y);
		}

		public override ulong AsUInt64()
		{
			return (ulong)this.singleValue;
		}

		public override long AsInt64()
		{
			return (long)this.singleValue;
		}

		/// <summary>
		/// On a platform with 4-byte pointers the float is truncated through int so that it fits in
		/// 32 bits; otherwise it goes through long. Either way, 5.8f yields an IntPtr of 5.
		/// </summary>
		public override System.IntPtr ToIntPtr()
		{
			long value;
			if (System.IntPtr.Size == 4)
			{
				value = (int)this.singleValue;
			}
			else
			{
				value = (long)this.singleValue;
			}
			return new System.IntPtr(value);
		}

		public override System.Type GetValueType()
		{
			return typeof(float);
		}

		/// <summary>
		/// Widening float to double is exact, so no precision is lost here.
		/// </summary>
		public override double AsDouble()
		{
			return this.singleValue;
		}

		public override short AsInt16()
		{
			return (short)this.singleValue;
		}

		public static CallDispatcher.StackValue Subtract(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool checkOverflow, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			float x = first.AsSingle();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			float y = second.AsSingle();
			return new CallDispatcher.SingleValue(x - y);
		}

		public override float AsSingle()
		{
			return this.singleValue;
		}

		public override CallDispatcher.StackValue Copy()
		{
			return new CallDispatcher.SingleValue(this.singleValue);
		}

		/// <summary>
		/// Float division does not throw: 1f / 0f is positive infinity and 0f / 0f is NaN.
		/// </summary>
		public static CallDispatcher.StackValue Divide(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			float x = first.AsSingle();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			float y = second.AsSingle();
			return new CallDispatcher.SingleValue(x / y);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)this.singleValue;
		}

		public override int AsInt32()
		{
			return (int)this.singleValue;
		}
	}

	/// <summary>
	/// Node holding a double, with the same static Add, Subtract, Multiply, Divide, Negate and
	/// Compare helpers as the float node, computed in double precision.
	/// </summary>
	private sealed class ArithmeticOp : CallDispatcher.AccessorBase
	{
		private double doubleValue;

		public override System.IntPtr ToIntPtr()
		{
			long value;
			if (System.IntPtr.Size == 4)
			{
				value = (int)this.doubleValue;
			}
			else
			{
				value = (long)this.doubleValue;
			}
			return new System.IntPtr(value);
		}

		public override double AsDouble()
		{
			return this.doubleValue;
		}

		public override byte AsByte()
		{
			return (byte)this.doubleValue;
		}

		/// <summary>
		/// Convert.ToBoolean is true for any nonzero double, so 0.5 gives true and only 0.0 or -0.0
		/// gives false.
		/// </summary>
		public override bool AsBoolean()
		{
			return System.Convert.ToBoolean(this.doubleValue);
		}

		/// <summary>
		/// Narrows to ushort first, so the char is the UTF-16 code unit of the truncated value. For
		/// example, 65.7 gives 'A'.
		/// </summary>
		public override char AsChar()
		{
			return (char)(ushort)this.doubleValue;
		}

		public override System.Type GetValueType()
		{
			return typeof(double);
		}

		public override uint AsUInt32()
		{
			return (uint)this.doubleValue;
		}

		public override System.TypeCode GetTypeCode()
		{
			return System.TypeCode.Double;
		}

		public override int AsInt32()
		{
			return (int)this.doubleValue;
		}

		public override ulong AsUInt64()
		{
			return (ulong)this.doubleValue;
		}

		public override short AsInt16()
		{
			return (short)this.doubleValue;
		}

		/// <summary>
		/// Narrowing to float rounds to the nearest float and can drop digits. Values beyond the
		/// float range become infinity.
		/// </summary>
		public override float AsSingle()
		{
			return (float)this.doubleValue;
		}

		/// <summary>
		/// Uses the same size split as ToIntPtr: it truncates through uint on 4-byte platforms and
		/// through ulong otherwise.
		/// </summary>
		public override System.UIntPtr ToUIntPtr()
		{
			ulong value;
			if (System.IntPtr.Size == 4)
			{
				value = (uint)this.doubleValue;
			}
			else
			{
				value = (ulong)this.doubleValue;
			}
			return new System.UIntPtr(value);
		}

		/// <summary>
		/// Uses the same flag scheme as the float Compare, but on doubles: 4 for equal, 64 when
		/// left is greater, and 1 otherwise, including when either side is NaN.
		/// </summary>
		public static CallDispatcher.StackValue Compare(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			double x = first.AsDouble();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			double y = second.AsDouble();
			int result;
			if (x == y)
			{
				result = 4;
			}
			else if (x > y)
			{
				result = 64;
			}
			else
			{
				result = 1;
			}
			return new CallDispatcher.BinaryFactory(result);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)this.doubleValue;
		}

		public static CallDispatcher.StackValue Divide(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			double x = first.AsDouble();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			double y = second.AsDouble();
			return new CallDispatcher.ArithmeticOp(x / y);
		}

		public static CallDispatcher.StackValue Subtract(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool checkOverflow, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			double x = first.AsDouble();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			double y = second.AsDouble();
			return new CallDispatcher.ArithmeticOp(x - y);
		}

		/// <summary>
		/// Reads the operand without unwrapping it, matching the float Negate.
		/// </summary>
		public static CallDispatcher.StackValue Negate(CallDispatcher.StackValue value)
		{
			return new CallDispatcher.ArithmeticOp(-value.AsDouble());
		}

		/// <summary>
		/// This is an unboxing cast, so only a boxed double is accepted. A boxed int or float
		/// throws InvalidCastException, and null throws NullReferenceException, unlike the
		/// Convert-based Assign of the other nodes.
		/// </summary>
		public override void Assign(object value)
		{
			this.doubleValue = (double)value;
		}

		public override long AsInt64()
		{
			return (long)this.doubleValue;
		}

		public override object GetRawValue()
		{
			return this.doubleValue;
		}

		public static CallDispatcher.StackValue Add(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool checkOverflow, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			double x = first.AsDouble();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			double y = second.AsDouble();
			return new CallDispatcher.ArithmeticOp(x + y);
		}

		public static CallDispatcher.StackValue Multiply(CallDispatcher.StackValue left, CallDispatcher.StackValue right, bool checkOverflow, bool unwrap)
		{
			CallDispatcher.StackValue first = unwrap ? left.Unwrap() : left;
			double x = first.AsDouble();
			CallDispatcher.StackValue second = unwrap ? right.Unwrap() : right;
			double y = second.AsDouble();
			return new CallDispatcher.ArithmeticOp(x * y);
		}

		public override CallDispatcher.StackValue Copy()
		{
			return new CallDispatcher.ArithmeticOp(this.doubleValue);
		}

		public override ushort AsUInt16()
		{
			return (ushort)this.doubleValue;
		}

		public ArithmeticOp(double value)
		{
			this.doubleValue = value;
		}
	}

	/// <summary>
	/// Node holding a string reference, which may be null.
	/// </summary>
	private sealed class StringNode : CallDispatcher.AccessorBase
	{
		private string stringValue;

		public override object GetRawValue()
		{
			return this.stringValue;
		}

		public override System.Type GetValueType()
		{
			return typeof(string);
		}

		/// <summary>
		/// Reports TypeCode.Object rather than TypeCode.String, even though GetValueType gives
		/// typeof(string).
		/// </summary>
		public override System.TypeCode GetTypeCode()
		{
			return System.TypeCode.Object;
		}

		public override CallDispatcher.StackValue Copy()
		{
			return new CallDispatcher.StringNode(this.stringValue);
		}

		/// <summary>
		/// Truthiness is only a null check, so an empty string counts as true.
		/// </summary>
		public override bool AsBoolean()
		{
			return this.stringValue != null;
		}

		public override string ToString()
		{
			return this.stringValue;
		}

		/// <summary>
		/// Null stays null. Any other value is turned into text by Convert.ToString, so a boxed 42
		/// is stored as "42".
		/// </summary>
		public override void Assign(object value)
		{
			this.stringValue = value == null ? null : System.Convert.ToString(value);
		}

		public StringNode(string value)
		{
			this.stringValue = value;
		}
	}

	private sealed partial class Int16Node : CallDispatcher.StackValue
	{
		/// <summary>
		/// Signed 16-bit value that every accessor in this node widens or truncates.
		/// </summary>
		private short shortValue;

		public override byte AsByte()
		{
			return (byte)this.shortValue;
		}

		public override System.Type GetValueType()
		{
			return typeof(short);
		}

		public override void Assign(object value)
		{
			this.shortValue = System.Convert.ToInt16(value);
		}

		public override short AsInt16()
		{
			return this.shortValue;
		}

		public override object GetRawValue()
		{
			return this.shortValue;
		}

		/// <summary>
		/// Casting a negative short to uint sign-extends, so -1 becomes 4294967295.
		/// </summary>
		public override uint AsUInt32()
		{
			return (uint)this.shortValue;
		}

		public override int AsInt32()
		{
			return this.shortValue;
		}

		/// <summary>
		/// Widens the value to int through AsInt32 and wraps it in a BinaryFactory node, so -5
		/// becomes a BinaryFactory holding -5. The same pattern appears in the other small nodes.
		/// </summary>
		public override CallDispatcher.AccessorBase AsReferenceValue()
		{
			return new CallDispatcher.BinaryFactory(this.AsInt32());
		}

		public override ushort AsUInt16()
		{
			return (ushort)this.shortValue;
		}

		/// <summary>
		/// Keeps only the low 8 bits as a signed byte, so 300 gives 44 and 200 gives -56.
		/// </summary>
		public override sbyte AsSByte()
		{
			return (sbyte)this.shortValue;
		}

		public override CallDispatcher.StackValue Copy()
		{
			return new CallDispatcher.Int16Node(this.shortValue);
		}
	}

	private sealed partial class UInt16Node : CallDispatcher.StackValue
	{
		private ushort ushortValue;

		public override ushort AsUInt16()
		{
			return this.ushortValue;
		}

		public override uint AsUInt32()
		{
			return this.ushortValue;
		}

		/// <summary>
		/// Widens by zero-extension before wrapping, so 65535 stays 65535 rather than turning
		/// negative.
		/// </summary>
		public override CallDispatcher.AccessorBase AsReferenceValue()
		{
			return new CallDispatcher.BinaryFactory(this.AsInt32());
		}

		public override object GetRawValue()
		{
			return this.ushortValue;
		}

		public override CallDispatcher.StackValue Copy()
		{
			return new CallDispatcher.UInt16Node(this.ushortValue);
		}

		public override int AsInt32()
		{
			return this.ushortValue;
		}

		public override System.Type GetValueType()
		{
			return typeof(ushort);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)this.ushortValue;
		}

		public override void Assign(object value)
		{
			this.ushortValue = System.Convert.ToUInt16(value);
		}

		public override byte AsByte()
		{
			return (byte)this.ushortValue;
		}

		/// <summary>
		/// Reinterprets the bits as signed, so 65535 becomes -1.
		/// </summary>
		public override short AsInt16()
		{
			return (short)this.ushortValue;
		}
	}

	private sealed partial class BoolNode : CallDispatcher.StackValue
	{
		private bool boolValue;

		public override void Assign(object value)
		{
			// Convert.ToBoolean accepts "True" or "False" strings and numbers, where any nonzero
			// number is true, and maps null to false.
			this.boolValue = System.Convert.ToBoolean(value);
		}

		public override CallDispatcher.StackValue Copy()
		{
			return new CallDispatcher.BoolNode(this.boolValue);
		}

		public override CallDispatcher.AccessorBase AsReferenceValue()
		{
			return new CallDispatcher.BinaryFactory(this.AsInt32());
		}

		public override object GetRawValue()
		{
			return this.boolValue;
		}

		/// <summary>
		/// Maps true to 1 and false to 0. AsReferenceValue builds its BinaryFactory from this
		/// number.
		/// </summary>
		public override int AsInt32()
		{
			return this.boolValue ? 1 : 0;
		}
	}

	/// <summary>
	/// Node for a char, whose numeric accessors work on its UTF-16 code unit.
	/// </summary>
	private sealed class CharNode : CallDispatcher.StackValue
	{
		private char charValue;

		public override object GetRawValue()
		{
			return this.charValue;
		}

		public override CallDispatcher.StackValue Copy()
		{
			return new CallDispatcher.CharNode(this.charValue);
		}

		public override int AsInt32()
		{
			return this.charValue;
		}

		public override uint AsUInt32()
		{
			return this.charValue;
		}

		public override ushort AsUInt16()
		{
			return this.charValue;
		}

		public override short AsInt16()
		{
			return (short)this.charValue;
		}

		public override CallDispatcher.AccessorBase AsReferenceValue()
		{
			return new CallDispatcher.BinaryFactory(this.AsInt32());
		}

		public override void Assign(object value)
		{
			// Convert.ToChar takes an integer code or a one-character string, maps null to '\0',
			// and throws on a string of any other length.
			this.charValue = System.Convert.ToChar(value);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)this.charValue;
		}

		public override byte AsByte()
		{
			return (byte)this.charValue;
		}

		public CharNode(char value)
		{
			this.charValue = value;
		}
	}

	private sealed partial class ByteValue : CallDispatcher.StackValue
	{
		/// <summary>
		/// Unsigned byte value held by this node.
		/// </summary>
		private byte byteValue;
	}
}
