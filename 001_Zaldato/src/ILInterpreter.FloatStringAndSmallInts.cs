using System;

public partial class ILInterpreter
{
	private sealed partial class Int64Value : AccessorBase
	{
		/// <summary>
		/// Reads the operand as a long whatever its own wrapper type is. In an unchecked context,
		/// negating long.MinValue gives long.MinValue again.
		/// </summary>
		public static StackValue Negate(StackValue operand)
		{
			long value = operand.ToInt64Value();
			return new Int64Value(-value);
		}

		public Int64Value(long value)
		{
			int64Value = value;
		}
	}

	private sealed class SingleValue : AccessorBase
	{
		private float storedSingle;

		/// <summary>
		/// Picks the conversion width from the process pointer size: with 4-byte pointers the float
		/// goes through uint, otherwise through ulong. Both truncate toward zero for in-range
		/// values, so 3.9f gives 3.
		/// </summary>
		public override UIntPtr ToUIntPtrValue()
		{
			if (IntPtr.Size != 4)
			{
				return new UIntPtr((ulong)storedSingle);
			}
			return new UIntPtr((uint)storedSingle);
		}

		/// <summary>
		/// When isUnsigned is set, each operand first passes through AsSelf; then both are read as
		/// float. The result is a SingleValue whatever the operands' own wrapper types are.
		/// </summary>
		public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			float leftValue = leftOperand.ToSingleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			float rightValue = rightOperand.ToSingleValue();
			return new SingleValue(leftValue - rightValue);
		}

		/// <summary>
		/// Truncates to ushort first, then reinterprets the result as a UTF-16 code unit, so 65.9f
		/// yields 'A'.
		/// </summary>
		public override char ToCharValue()
		{
			return (char)(ushort)storedSingle;
		}

		public override IntPtr ToIntPtrValue()
		{
			if (IntPtr.Size != 4)
			{
				return new IntPtr((long)storedSingle);
			}
			return new IntPtr((int)storedSingle);
		}

		public override float ToSingleValue()
		{
			return storedSingle;
		}

		public override long ToInt64Value()
		{
			return (long)storedSingle;
		}

		public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			float leftValue = leftOperand.ToSingleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			float rightValue = rightOperand.ToSingleValue();
			return new SingleValue(leftValue + rightValue);
		}

		/// <summary>
		/// Widening float to double is exact, so no precision is lost.
		/// </summary>
		public override double ToDoubleValue()
		{
			return storedSingle;
		}

		public override int ToInt32Value()
		{
			return (int)storedSingle;
		}

		public override uint ToUInt32Value()
		{
			return (uint)storedSingle;
		}

		/// <summary>
		/// Floating-point division does not throw: 1f / 0f gives positive infinity and 0f / 0f
		/// gives NaN.
		/// </summary>
		public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			float leftValue = leftOperand.ToSingleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			float rightValue = rightOperand.ToSingleValue();
			return new SingleValue(leftValue / rightValue);
		}

		public override sbyte ToSByteValue()
		{
			return (sbyte)storedSingle;
		}

		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			float leftValue = leftOperand.ToSingleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			float rightValue = rightOperand.ToSingleValue();
			return new SingleValue(leftValue * rightValue);
		}

		public override TypeCode GetTypeCodeValue()
		{
			return TypeCode.Single;
		}

		/// <summary>
		/// Returns a new wrapper with the same value, so a later SetObject on either object leaves
		/// the other unchanged.
		/// </summary>
		public override StackValue Resolve()
		{
			return new SingleValue(storedSingle);
		}

		public override ulong ToUInt64Value()
		{
			return (ulong)storedSingle;
		}

		/// <summary>
		/// Convert.ToSingle accepts a boxed number or a numeric string and returns 0 for null.
		/// Objects that are not IConvertible make it throw InvalidCastException.
		/// </summary>
		public override void SetObject(object value)
		{
			storedSingle = Convert.ToSingle(value);
		}

		/// <summary>
		/// True for any nonzero value, including NaN; both 0f and -0f give false.
		/// </summary>
		public override bool ToBooleanValue()
		{
			return Convert.ToBoolean(storedSingle);
		}

		public override Type GetSystemType()
		{
			return typeof(float);
		}

		public override object GetValue()
		{
			return storedSingle;
		}

		/// <summary>
		/// Flips the sign of the operand read as float: 0f becomes -0f and NaN stays NaN.
		/// </summary>
		public static StackValue Negate(StackValue operand)
		{
			float value = -operand.ToSingleValue();
			return new SingleValue(value);
		}

		public override short ToInt16Value()
		{
			return (short)storedSingle;
		}

		public override ushort ToUInt16Value()
		{
			return (ushort)storedSingle;
		}

		public override byte ToByteValue()
		{
			return (byte)storedSingle;
		}

		/// <summary>
		/// Yields 2 when the operands are equal, 64 when left is greater and 16 otherwise, wrapped
		/// in an Int32Value. Any comparison with NaN is false, so a NaN on either side falls
		/// through to 16. For example, 1.5f against 2f gives 16, while 3f against 2f gives 64.
		/// </summary>
		public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			float leftValue = leftOperand.ToSingleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			float rightValue = rightOperand.ToSingleValue();
			int result;
			if (leftValue == rightValue)
			{
				result = 2;
			}
			else if (leftValue > rightValue)
			{
				result = 64;
			}
			else
			{
				result = 16;
			}
			return new Int32Value(result);
		}

		public SingleValue(float value)
		{
			storedSingle = value;
		}
	}

	private sealed partial class DoubleValue : AccessorBase
	{
		/// <summary>
		/// The integer conversions below truncate toward zero, so -2.7 gives -2.
		/// </summary>
		private double storedDouble;

		public override TypeCode GetTypeCodeValue()
		{
			return TypeCode.Double;
		}

		public override UIntPtr ToUIntPtrValue()
		{
			ulong value;
			if (IntPtr.Size != 4)
			{
				value = (ulong)storedDouble;
			}
			else
			{
				value = (uint)storedDouble;
			}
			return new UIntPtr(value);
		}

		public override long ToInt64Value()
		{
			return (long)storedDouble;
		}

		public override ulong ToUInt64Value()
		{
			return (ulong)storedDouble;
		}

		public override uint ToUInt32Value()
		{
			return (uint)storedDouble;
		}

		public override ushort ToUInt16Value()
		{
			return (ushort)storedDouble;
		}

		public static StackValue Negate(StackValue operand)
		{
			double value = -operand.ToDoubleValue();
			return new DoubleValue(value);
		}

		public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			double leftValue = leftOperand.ToDoubleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			double rightValue = rightOperand.ToDoubleValue();
			return new DoubleValue(leftValue + rightValue);
		}

		public override double ToDoubleValue()
		{
			return storedDouble;
		}

		public override float ToSingleValue()
		{
			return (float)storedDouble;
		}

		public override short ToInt16Value()
		{
			return (short)storedDouble;
		}

		public override sbyte ToSByteValue()
		{
			return (sbyte)storedDouble;
		}

		/// <summary>
		/// Unboxes directly, so value must be a boxed double. A boxed float or int throws
		/// InvalidCastException and null throws NullReferenceException, unlike
		/// SingleValue.SetObject, which converts through Convert.ToSingle.
		/// </summary>
		public override void SetObject(object value)
		{
			storedDouble = (double)value;
		}

		/// <summary>
		/// Truncates to ushort and reinterprets the result as a char.
		/// </summary>
		public override char ToCharValue()
		{
			return (char)(ushort)storedDouble;
		}

		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			double leftValue = leftOperand.ToDoubleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			double rightValue = rightOperand.ToDoubleValue();
			return new DoubleValue(leftValue * rightValue);
		}

		public override int ToInt32Value()
		{
			return (int)storedDouble;
		}

		public override bool ToBooleanValue()
		{
			return Convert.ToBoolean(storedDouble);
		}

		public override IntPtr ToIntPtrValue()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = (long)storedDouble;
			}
			else
			{
				value = (int)storedDouble;
			}
			return new IntPtr(value);
		}

		public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			double leftValue = leftOperand.ToDoubleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			double rightValue = rightOperand.ToDoubleValue();
			return new DoubleValue(leftValue - rightValue);
		}

		public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			double leftValue = leftOperand.ToDoubleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			double rightValue = rightOperand.ToDoubleValue();
			return new DoubleValue(leftValue / rightValue);
		}

		public override object GetValue()
		{
			return storedDouble;
		}

		public override byte ToByteValue()
		{
			return (byte)storedDouble;
		}

		public override StackValue Resolve()
		{
			return new DoubleValue(storedDouble);
		}

		/// <summary>
		/// Uses the same 2, 64 and 16 results as SingleValue.Compare, but at double precision. Two
		/// values that would round to the same float can still compare unequal here.
		/// </summary>
		public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.AsSelf() : left;
			double leftValue = leftOperand.ToDoubleValue();
			StackValue rightOperand = isUnsigned ? right.AsSelf() : right;
			double rightValue = rightOperand.ToDoubleValue();
			int result;
			if (leftValue == rightValue)
			{
				result = 2;
			}
			else if (leftValue > rightValue)
			{
				result = 64;
			}
			else
			{
				result = 16;
			}
			return new Int32Value(result);
		}
	}

	/// <summary>
	/// Holds a string reference that may be null, and reports its type code as TypeCode.Object
	/// rather than TypeCode.String.
	/// </summary>
	private sealed class StringValue : AccessorBase
	{
		private string storedString;

		/// <summary>
		/// Null stays null; any other object is turned into text with Convert.ToString, so a boxed
		/// 42 becomes "42".
		/// </summary>
		public override void SetObject(object value)
		{
			string text;
			if (value == null)
			{
				text = null;
			}
			else
			{
				text = Convert.ToString(value);
			}
			storedString = text;
		}

		public override object GetValue()
		{
			return storedString;
		}

		public override StackValue Resolve()
		{
			return new StringValue(storedString);
		}

		/// <summary>
		/// True for any non-null reference whatever its contents; false only for null.
		/// </summary>
		public override bool ToBooleanValue()
		{
			return storedString != null;
		}

		/// <summary>
		/// Returns the stored reference itself, which can be null.
		/// </summary>
		public override string ToString()
		{
			return storedString;
		}

		public override TypeCode GetTypeCodeValue()
		{
			return TypeCode.Object;
		}

		public StringValue(string value)
		{
			storedString = value;
		}
	}

	private sealed partial class Int16Value : StackValue
	{
		/// <summary>
		/// The conversions below reinterpret or truncate this value's bits rather than checking its
		/// range.
		/// </summary>
		private short storedInt16;

		/// <summary>
		/// Reinterprets the bits: -1 becomes 65535.
		/// </summary>
		public override ushort ToUInt16Value()
		{
			return (ushort)storedInt16;
		}

		public override int ToInt32Value()
		{
			return storedInt16;
		}

		/// <summary>
		/// Sign-extends before reinterpreting, so -1 becomes 4294967295, not 65535.
		/// </summary>
		public override uint ToUInt32Value()
		{
			return (uint)storedInt16;
		}

		public override object GetValue()
		{
			return storedInt16;
		}

		public override void SetObject(object value)
		{
			// Convert.ToInt16 returns 0 for null and throws OverflowException for numbers outside
			// the short range, such as 40000.
			storedInt16 = Convert.ToInt16(value);
		}

		public override StackValue Resolve()
		{
			return new Int16Value(storedInt16);
		}

		/// <summary>
		/// Keeps only the low 8 bits: 300 becomes 44.
		/// </summary>
		public override byte ToByteValue()
		{
			return (byte)storedInt16;
		}

		/// <summary>
		/// Widens with sign extension into an Int32Value, so -5 stays -5.
		/// </summary>
		public override AccessorBase AsPrimitive()
		{
			int value = ToInt32Value();
			return new Int32Value(value);
		}

		public override short ToInt16Value()
		{
			return storedInt16;
		}

		public override sbyte ToSByteValue()
		{
			return (sbyte)storedInt16;
		}
	}

	private sealed class UInt16Value : StackValue
	{
		private ushort storedUInt16;

		public override void SetObject(object value)
		{
			// Convert.ToUInt16 throws OverflowException for negative numbers and values above
			// 65535; null gives 0.
			storedUInt16 = Convert.ToUInt16(value);
		}

		public override int ToInt32Value()
		{
			return storedUInt16;
		}

		/// <summary>
		/// Keeps the low 8 bits as a signed byte: 200 becomes -56.
		/// </summary>
		public override sbyte ToSByteValue()
		{
			return (sbyte)storedUInt16;
		}

		public override StackValue Resolve()
		{
			return new UInt16Value(storedUInt16);
		}

		public override uint ToUInt32Value()
		{
			return storedUInt16;
		}

		/// <summary>
		/// Reinterprets the bits, so 65535 becomes -1.
		/// </summary>
		public override short ToInt16Value()
		{
			return (short)storedUInt16;
		}

		public override ushort ToUInt16Value()
		{
			return storedUInt16;
		}

		public override byte ToByteValue()
		{
			return (byte)storedUInt16;
		}

		public override object GetValue()
		{
			return storedUInt16;
		}

		/// <summary>
		/// Zero-extends into an Int32Value, so 65535 stays 65535 rather than becoming -1.
		/// </summary>
		public override AccessorBase AsPrimitive()
		{
			int value = ToInt32Value();
			return new Int32Value(value);
		}

		public override Type GetSystemType()
		{
			return typeof(ushort);
		}

		public UInt16Value(ushort value)
		{
			storedUInt16 = value;
		}
	}

	private sealed partial class BooleanValue : StackValue
	{
		private bool storedBoolean;

		/// <summary>
		/// Maps true to 1 and false to 0; AsPrimitive relies on this mapping.
		/// </summary>
		public override int ToInt32Value()
		{
			if (!storedBoolean)
			{
				return 0;
			}
			return 1;
		}

		public override Type GetSystemType()
		{
			return typeof(bool);
		}

		public override StackValue Resolve()
		{
			return new BooleanValue(storedBoolean);
		}

		public override object GetValue()
		{
			return storedBoolean;
		}

		public override void SetObject(object value)
		{
			// Convert.ToBoolean treats nonzero numbers as true and parses "True" or "False"
			// strings; null gives false.
			storedBoolean = Convert.ToBoolean(value);
		}

		public override AccessorBase AsPrimitive()
		{
			return new Int32Value(ToInt32Value());
		}
	}

	private sealed partial class CharValue : StackValue
	{
		private char charValue;

		public override object GetValue()
		{
			return charValue;
		}

		/// <summary>
		/// Keeps only the low 8 bits of the UTF-16 code unit: U+0141 (321) becomes 65.
		/// </summary>
		public override byte ToByteValue()
		{
			return (byte)charValue;
		}

		public override StackValue Resolve()
		{
			return new CharValue(charValue);
		}

		public override sbyte ToSByteValue()
		{
			// Reinterprets the low 8 bits as signed, so a code unit of 200 becomes -56.
			return (sbyte)charValue;
		}

		/// <summary>
		/// Wraps the ToInt32Value result in a new Int32Value.
		/// </summary>
		public override AccessorBase AsPrimitive()
		{
			return new Int32Value(ToInt32Value());
		}

		/// <summary>
		/// Returns the UTF-16 code unit unchanged, since char and ushort share the same 16-bit
		/// range.
		/// </summary>
		public override ushort ToUInt16Value()
		{
			return charValue;
		}
	}
}
