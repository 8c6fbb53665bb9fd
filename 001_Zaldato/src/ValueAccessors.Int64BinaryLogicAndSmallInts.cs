/*
 * Arithmetic, comparison and conversion helpers plus value holders: a partial Int64Value gains
 * negate, divide, bitwise not/or and float conversion; one nested class stores a float and another
 * a double, each with static add, subtract, multiply, divide, negate and a three-way compare
 * returning an Int32Value; further holders keep a string, a short, a ushort and a bool. Every
 * static operator reads its operands through the ValueBox conversion methods, optionally routing
 * each through ToUnsigned first, and returns a new holder. Dereference copies the stored value
 * into a fresh instance of the same class.
 */
using System;

public partial class ValueAccessors
{
	private sealed partial class Int64Value : ValueAccessor
	{
		public static ValueBox NegateInt64(ValueBox operand)
		{
			return new Int64Value(-operand.ToInt64());
		}

		/// <summary>
		/// With isUnsigned set, both operands are read as ulong and the quotient's bits are stored
		/// back as long, e.g. -1 (18446744073709551615 unsigned) divided by 2 gives
		/// 9223372036854775807, while signed -1 / 2 gives 0. Integer division truncates toward
		/// zero, and a zero divisor throws DivideByZeroException in either branch.
		/// </summary>
		public static ValueBox DivideInt64(ValueBox left, ValueBox right, bool isUnsigned)
		{
			long quotient;
			if (isUnsigned)
			{
				ulong dividend = left.ToUInt64();
				ulong divisor = right.ToUInt64();
				quotient = (long)(dividend / divisor);
			}
			else
			{
				long dividend = left.ToInt64();
				long divisor = right.ToInt64();
				quotient = dividend / divisor;
			}
			return new Int64Value(quotient);
		}

		public static ValueBox BitwiseNotInt64(ValueBox operand)
		{
			return new Int64Value(~operand.ToInt64());
		}

		/// <summary>
		/// Convert.ToInt64 rounds fractional inputs to the nearest even number, so 2.5 gives 2 and
		/// 3.5 gives 4, and throws OverflowException for values outside the long range.
		/// </summary>
		public override void SetValue(object value)
		{
			longValue = System.Convert.ToInt64(value);
		}

		/// <summary>
		/// The implicit long-to-float conversion keeps only 24 significant bits, so 16777217 comes
		/// back as 16777216.
		/// </summary>
		public override float ToSingle()
		{
			return longValue;
		}

		public static ValueBox BitwiseOrInt64(ValueBox left, ValueBox right)
		{
			long leftValue = left.ToInt64();
			long rightValue = right.ToInt64();
			return new Int64Value(leftValue | rightValue);
		}
	}

	private sealed class BinaryOperation : ValueAccessor
	{
		/// <summary>
		/// The only state; each conversion below casts from it, truncating toward zero for in-range
		/// integer targets, e.g. 3.9f gives 3 and -3.9f gives -3.
		/// </summary>
		private float singleValue;

		/// <summary>
		/// In a 32-bit process the float is narrowed through int so the long handed to the IntPtr
		/// constructor fits in 32 bits, which that constructor requires there; 64-bit processes
		/// cast straight to long.
		/// </summary>
		public override IntPtr ToIntPtr()
		{
			long value;
			if (System.IntPtr.Size != 4)
			{
				value = (long)singleValue;
			}
			else
			{
				int narrowValue = (int)singleValue;
				value = narrowValue;
			}
			return new IntPtr(value);
		}

		public override int ToInt32()
		{
			return (int)singleValue;
		}

		public override char ToChar()
		{
			// Goes through ushort to get a UTF-16 code unit, e.g. 65.7f becomes 65, the character
			// 'A'.
			return (char)(ushort)singleValue;
		}

		public override void SetValue(object value)
		{
			// Convert.ToSingle accepts any convertible value, such as a boxed int or a numeric
			// string, returns 0 for null and throws on values it cannot convert.
			singleValue = System.Convert.ToSingle(value);
		}

		public override byte ToByte()
		{
			return (byte)singleValue;
		}

		public override uint ToUInt32()
		{
			return (uint)singleValue;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)singleValue;
		}

		public override object GetValue()
		{
			return singleValue;
		}

		public override short ToInt16()
		{
			return (short)singleValue;
		}

		/// <summary>
		/// Both operands are read as float (after ToUnsigned when isUnsigned is set) and the
		/// outcome is coded as 8 for equal, 64 for greater and 2 otherwise; since every comparison
		/// involving NaN is false, a NaN on either side yields 2. Example: 3f against 2f gives 64.
		/// </summary>
		public static ValueBox CompareSingles(ValueBox left, ValueBox right, bool isUnsigned)
		{
			float leftValue = (isUnsigned ? left.ToUnsigned() : left).ToSingle();
			float rightValue = (isUnsigned ? right.ToUnsigned() : right).ToSingle();
			int result;
			if (leftValue == rightValue)
			{
				result = 8;
			}
			else if (leftValue > rightValue)
			{
				result = 64;
			}
			else
			{
				result = 2;
			}
			return new Int32Value(result);
		}

		/// <summary>
		/// Uses the same 32-bit narrowing as ToIntPtr, via uint, so the UIntPtr constructor
		/// receives a value it accepts on that platform.
		/// </summary>
		public override UIntPtr ToNUInt()
		{
			ulong value;
			if (System.IntPtr.Size != 4)
			{
				value = (ulong)singleValue;
			}
			else
			{
				value = (uint)singleValue;
			}
			return new UIntPtr(value);
		}

		/// <summary>
		/// Floating-point division does not throw on a zero divisor: 1 / 0 gives positive infinity
		/// and 0 / 0 gives NaN.
		/// </summary>
		public static ValueBox DivideSingles(ValueBox left, ValueBox right, bool isUnsigned)
		{
			float dividend = (isUnsigned ? left.ToUnsigned() : left).ToSingle();
			float divisor = (isUnsigned ? right.ToUnsigned() : right).ToSingle();
			return new BinaryOperation(dividend / divisor);
		}

		public static ValueBox NegateSingle(ValueBox operand)
		{
			return new BinaryOperation(-operand.ToSingle());
		}

		/// <summary>
		/// Products beyond the float range become infinity instead of throwing.
		/// </summary>
		public static ValueBox MultiplySingles(ValueBox left, ValueBox right, bool overflowChecked, bool isUnsigned)
		{
			float leftValue = (isUnsigned ? left.ToUnsigned() : left).ToSingle();
			float rightValue = (isUnsigned ? right.ToUnsigned() : right).ToSingle();
			return new BinaryOperation(leftValue * rightValue);
		}

		/// <summary>
		/// Returns an independent copy, so a later SetValue on either instance leaves the other
		/// unchanged.
		/// </summary>
		public override ValueBox Dereference()
		{
			return new BinaryOperation(singleValue);
		}

		public override ulong ToUInt64()
		{
			return (ulong)singleValue;
		}

		public static ValueBox AddSingles(ValueBox left, ValueBox right, bool overflowChecked, bool isUnsigned)
		{
			float leftValue = (isUnsigned ? left.ToUnsigned() : left).ToSingle();
			float rightValue = (isUnsigned ? right.ToUnsigned() : right).ToSingle();
			return new BinaryOperation(leftValue + rightValue);
		}

		public override float ToSingle()
		{
			return singleValue;
		}

		public override long ToInt64()
		{
			return (long)singleValue;
		}

		public static ValueBox SubtractSingles(ValueBox left, ValueBox right, bool overflowChecked, bool isUnsigned)
		{
			float leftValue = (isUnsigned ? left.ToUnsigned() : left).ToSingle();
			float rightValue = (isUnsigned ? right.ToUnsigned() : right).ToSingle();
			return new BinaryOperation(leftValue - rightValue);
		}

		public override ushort ToUInt16()
		{
			return (ushort)singleValue;
		}

		public override double ToDouble()
		{
			return singleValue;
		}

		/// <summary>
		/// Convert.ToBoolean is true for any nonzero value, NaN included, and false for 0 and -0.
		/// </summary>
		public override bool ToBoolean()
		{
			return System.Convert.ToBoolean(singleValue);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		public BinaryOperation(float value)
		{
			singleValue = value;
		}
	}

	/// <summary>
	/// Double-precision counterpart of the float holder above, applying the same conversion,
	/// arithmetic and compare rules to a double.
	/// </summary>
	private sealed class LogicalValue : ValueAccessor
	{
		private double doubleValue;

		public override UIntPtr ToNUInt()
		{
			ulong value;
			if (System.IntPtr.Size != 4)
			{
				value = (ulong)doubleValue;
			}
			else
			{
				uint narrowValue = (uint)doubleValue;
				value = narrowValue;
			}
			return new UIntPtr(value);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Double;
		}

		public override long ToInt64()
		{
			return (long)doubleValue;
		}

		public override int ToInt32()
		{
			return (int)doubleValue;
		}

		public static ValueBox MultiplyDoubles(ValueBox left, ValueBox right, bool overflowChecked, bool isUnsigned)
		{
			double leftValue = (isUnsigned ? left.ToUnsigned() : left).ToDouble();
			double rightValue = (isUnsigned ? right.ToUnsigned() : right).ToDouble();
			return new LogicalValue(leftValue * rightValue);
		}

		public static ValueBox AddDoubles(ValueBox left, ValueBox right, bool overflowChecked, bool isUnsigned)
		{
			double leftValue = (isUnsigned ? left.ToUnsigned() : left).ToDouble();
			double rightValue = (isUnsigned ? right.ToUnsigned() : right).ToDouble();
			return new LogicalValue(leftValue + rightValue);
		}

		public override char ToChar()
		{
			return (char)(ushort)doubleValue;
		}

		public override void SetValue(object value)
		{
			// Unlike the float holder, this is an unboxing cast, so value must be a boxed double:
			// a boxed int or float throws InvalidCastException and null throws
			// NullReferenceException.
			doubleValue = (double)value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)doubleValue;
		}

		public override bool ToBoolean()
		{
			return System.Convert.ToBoolean(doubleValue);
		}

		public static ValueBox SubtractDoubles(ValueBox left, ValueBox right, bool overflowChecked, bool isUnsigned)
		{
			double leftValue = (isUnsigned ? left.ToUnsigned() : left).ToDouble();
			double rightValue = (isUnsigned ? right.ToUnsigned() : right).ToDouble();
			return new LogicalValue(leftValue - rightValue);
		}

		public override float ToSingle()
		{
			// Narrowing to float rounds to nearest and overflows to infinity, e.g. 1e39 becomes
			// positive infinity.
			return (float)doubleValue;
		}

		public override object GetValue()
		{
			return doubleValue;
		}

		/// <summary>
		/// Uses the same 8/64/2 coding as CompareSingles but compares at double precision, so
		/// values that differ only beyond float precision still order correctly.
		/// </summary>
		public static ValueBox CompareDoubles(ValueBox left, ValueBox right, bool isUnsigned)
		{
			double leftValue = (isUnsigned ? left.ToUnsigned() : left).ToDouble();
			double rightValue = (isUnsigned ? right.ToUnsigned() : right).ToDouble();
			int result;
			if (leftValue == rightValue)
			{
				result = 8;
			}
			else if (leftValue > rightValue)
			{
				result = 64;
			}
			else
			{
				result = 2;
			}
			return new Int32Value(result);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)doubleValue;
		}

		public static ValueBox DivideDoubles(ValueBox left, ValueBox right, bool isUnsigned)
		{
			double dividend = (isUnsigned ? left.ToUnsigned() : left).ToDouble();
			double divisor = (isUnsigned ? right.ToUnsigned() : right).ToDouble();
			return new LogicalValue(dividend / divisor);
		}

		public override IntPtr ToIntPtr()
		{
			long value;
			if (System.IntPtr.Size != 4)
			{
				value = (long)doubleValue;
			}
			else
			{
				int narrowValue = (int)doubleValue;
				value = narrowValue;
			}
			return new IntPtr(value);
		}

		public override short ToInt16()
		{
			return (short)doubleValue;
		}

		public override byte ToByte()
		{
			return (byte)doubleValue;
		}

		public override ulong ToUInt64()
		{
			return (ulong)doubleValue;
		}

		public override uint ToUInt32()
		{
			return (uint)doubleValue;
		}

		public override Type GetValueType()
		{
			return typeof(double);
		}

		public override double ToDouble()
		{
			return doubleValue;
		}

		public override ValueBox Dereference()
		{
			return new LogicalValue(doubleValue);
		}

		public static ValueBox NegateDouble(ValueBox operand)
		{
			return new LogicalValue(-operand.ToDouble());
		}

		public LogicalValue(double value)
		{
			doubleValue = value;
		}
	}

	private sealed class StringValue : ValueAccessor
	{
		private string text;

		public override ValueBox Dereference()
		{
			return new StringValue(text);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override string ToString()
		{
			return text;
		}

		/// <summary>
		/// Any non-null text counts as true, whatever its content.
		/// </summary>
		public override bool ToBoolean()
		{
			return text != null;
		}

		public override Type GetValueType()
		{
			return typeof(string);
		}

		/// <summary>
		/// Null is kept as null rather than passed to Convert.ToString; other values take their
		/// culture-aware string form.
		/// </summary>
		public override void SetValue(object value)
		{
			string newText;
			if (value == null)
			{
				newText = null;
			}
			else
			{
				newText = System.Convert.ToString(value);
			}
			text = newText;
		}

		public override object GetValue()
		{
			return text;
		}

		public StringValue(string value)
		{
			text = value;
		}
	}

	/// <summary>
	/// Holds a short; in an unchecked context the narrowing casts keep the bit pattern, e.g. -1
	/// reads as 65535 through ToUInt16 and 255 through ToByte.
	/// </summary>
	private sealed class Int16Constant : ValueBox
	{
		private short shortValue;

		public override void SetValue(object value)
		{
			shortValue = System.Convert.ToInt16(value);
		}

		public override ushort ToUInt16()
		{
			return (ushort)shortValue;
		}

		public override int ToInt32()
		{
			return shortValue;
		}

		public override Type GetValueType()
		{
			return typeof(short);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)shortValue;
		}

		/// <summary>
		/// Widens through ToInt32 with sign extension, so -5 becomes the Int32Value -5.
		/// </summary>
		public override ValueAccessor AsPrimitive()
		{
			int value = ToInt32();
			return new Int32Value(value);
		}

		/// <summary>
		/// The short is sign-extended before reinterpretation, so -1 gives 4294967295.
		/// </summary>
		public override uint ToUInt32()
		{
			return (uint)shortValue;
		}

		public override byte ToByte()
		{
			return (byte)shortValue;
		}

		public override short ToInt16()
		{
			return shortValue;
		}

		public override ValueBox Dereference()
		{
			return new Int16Constant(shortValue);
		}

		public override object GetValue()
		{
			return shortValue;
		}

		public Int16Constant(short value)
		{
			shortValue = value;
		}
	}

	private sealed class UInt16Constant : ValueBox
	{
		private ushort ushortValue;

		/// <summary>
		/// Keeps the low 8 bits read as signed in an unchecked context, e.g. 200 becomes -56.
		/// </summary>
		public override sbyte ToSByte()
		{
			return (sbyte)ushortValue;
		}

		public override object GetValue()
		{
			return ushortValue;
		}

		/// <summary>
		/// Widens by zero extension, so 65535 stays 65535 rather than becoming -1 as ToInt16 would
		/// give.
		/// </summary>
		public override ValueAccessor AsPrimitive()
		{
			int value = ToInt32();
			return new Int32Value(value);
		}

		public override byte ToByte()
		{
			return (byte)ushortValue;
		}

		public override int ToInt32()
		{
			return ushortValue;
		}

		public override short ToInt16()
		{
			return (short)ushortValue;
		}

		public override void SetValue(object value)
		{
			ushortValue = System.Convert.ToUInt16(value);
		}

		public override uint ToUInt32()
		{
			return ushortValue;
		}

		public override ushort ToUInt16()
		{
			return ushortValue;
		}

		public override ValueBox Dereference()
		{
			return new UInt16Constant(ushortValue);
		}

		public UInt16Constant(ushort value)
		{
			ushortValue = value;
		}
	}

	private sealed partial class BoolBox : ValueBox
	{
		private bool boolValue;

		public override Type GetValueType()
		{
			return typeof(bool);
		}

		/// <summary>
		/// A new holder with the same flag, so the copy and the original change independently.
		/// </summary>
		public override ValueBox Dereference()
		{
			return new BoolBox(boolValue);
		}

		/// <summary>
		/// Promotes the bool to an Int32Value using whatever ToInt32 returns for this holder.
		/// </summary>
		public override ValueAccessor AsPrimitive()
		{
			int value = ToInt32();
			return new Int32Value(value);
		}
	}
}
