/*
 * Wraps single primitive values (float, double, string, and the small and unsigned integer types)
 * as evaluation-stack values. Each nested class keeps one field and overrides the StackValue or
 * ConvertibleValue members for conversion, boxing, cloning and in-place reassignment through
 * SetValueObject. The static Add, Subtract, Multiply, Divide, Negate and Compare helpers on
 * SingleValue and DoubleValue take two stack values of any kind, optionally pass each through
 * ToUnsigned, read them as float or double, and return a fresh value object rather than changing
 * either operand. Narrowing conversions are plain C# casts, so floating values are truncated
 * toward zero.
 */
using System;

public partial class IlTranslator
{
	private sealed partial class SingleValue : IlTranslator.ConvertibleValue
	{
		public SingleValue(float value)
		{
			this.value = value;
		}

		/// <summary>
		/// Truncates toward zero, so 7.9f gives 7.
		/// </summary>
		public override ulong ToUInt64()
		{
			return (ulong)this.value;
		}

		/// <summary>
		/// Both operands are read as float after the optional ToUnsigned step, so an integer
		/// operand is widened before comparing.
		/// </summary>
		public static IlTranslator.StackValue Compare(IlTranslator.StackValue left, IlTranslator.StackValue right, bool asUnsigned)
		{
			IlTranslator.StackValue first = asUnsigned ? left.ToUnsigned() : left;
			float leftValue = first.ToSingle();
			IlTranslator.StackValue second = asUnsigned ? right.ToUnsigned() : right;
			float rightValue = second.ToSingle();
			int result;
			// A NaN on either side fails both this test and the next one, so it falls through to
			// 32, the same code as "less than".
			if (leftValue == rightValue)
			{
				// Equal, greater and the fallback each produce a distinct single-bit code, wrapped
				// in an Int32Value for the caller to test.
				result = 16;
			}
			else if (leftValue > rightValue)
			{
				result = 4;
			}
			else
			{
				result = 32;
			}
			return new IlTranslator.Int32Value(result);
		}

		public override char ToChar()
		{
			// Goes through ushort first so the float is truncated to an integer before becoming a
			// UTF-16 unit; 65.7f becomes 65, which is 'A'.
			return (char)(ushort)this.value;
		}

		public override double ToDouble()
		{
			return this.value;
		}

		public override IntPtr ToIntPtr()
		{
			long value;
			// In a 32-bit process the float is truncated to int and then widened, so 3.9f gives a
			// pointer value of 3 on either pointer size.
			if (IntPtr.Size == 4)
			{
				value = (int)this.value;
			}
			else
			{
				value = (long)this.value;
			}
			return new IntPtr(value);
		}

		public override uint ToUInt32()
		{
			return (uint)this.value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		public override object GetBoxedValue()
		{
			return this.value;
		}

		public override int ToInt32()
		{
			return (int)this.value;
		}

		/// <summary>
		/// Returns a separate instance, so a later SetValueObject on either copy leaves the other
		/// unchanged.
		/// </summary>
		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.SingleValue(this.value);
		}

		/// <summary>
		/// Operands are converted before adding, so an Int32Value 2 plus a SingleValue 0.5f gives a
		/// new SingleValue 2.5f.
		/// </summary>
		public static IlTranslator.StackValue Add(IlTranslator.StackValue left, IlTranslator.StackValue right, bool checkOverflow, bool asUnsigned)
		{
			IlTranslator.StackValue first = asUnsigned ? left.ToUnsigned() : left;
			float leftValue = first.ToSingle();
			IlTranslator.StackValue second = asUnsigned ? right.ToUnsigned() : right;
			float rightValue = second.ToSingle();
			return new IlTranslator.SingleValue(leftValue + rightValue);
		}

		public override float ToSingle()
		{
			return this.value;
		}
	}

	private sealed partial class DoubleValue : IlTranslator.ConvertibleValue
	{
		/// <summary>
		/// Holds the wrapped number; SetValueObject overwrites it in place, which is why Clone is
		/// used to get an independent copy.
		/// </summary>
		private double value;

		/// <summary>
		/// Uses IEEE division, so a zero divisor gives infinity or NaN instead of throwing; 1.0 /
		/// 0.0 is positive infinity.
		/// </summary>
		public static IlTranslator.StackValue Divide(IlTranslator.StackValue left, IlTranslator.StackValue right, bool asUnsigned)
		{
			IlTranslator.StackValue first = asUnsigned ? left.ToUnsigned() : left;
			double leftValue = first.ToDouble();
			IlTranslator.StackValue second = asUnsigned ? right.ToUnsigned() : right;
			double rightValue = second.ToDouble();
			return new IlTranslator.DoubleValue(leftValue / rightValue);
		}

		public override int ToInt32()
		{
			return (int)this.value;
		}

		public override ulong ToUInt64()
		{
			return (ulong)this.value;
		}

		public override float ToSingle()
		{
			return (float)this.value;
		}

		public override char ToChar()
		{
			// Truncates to ushort before the char cast, the same path as SingleValue.ToChar.
			return (char)(ushort)this.value;
		}

		public override short ToInt16()
		{
			return (short)this.value;
		}

		public override byte ToByte()
		{
			return (byte)this.value;
		}

		public override double ToDouble()
		{
			return this.value;
		}

		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.DoubleValue(this.value);
		}

		/// <summary>
		/// Computes left minus right in that order after both are read as double; 5 minus 7.5 gives
		/// -2.5.
		/// </summary>
		public static IlTranslator.StackValue Subtract(IlTranslator.StackValue left, IlTranslator.StackValue right, bool checkOverflow, bool asUnsigned)
		{
			IlTranslator.StackValue first = asUnsigned ? left.ToUnsigned() : left;
			double leftValue = first.ToDouble();
			IlTranslator.StackValue second = asUnsigned ? right.ToUnsigned() : right;
			double rightValue = second.ToDouble();
			return new IlTranslator.DoubleValue(leftValue - rightValue);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.value;
		}

		public static IlTranslator.StackValue Add(IlTranslator.StackValue left, IlTranslator.StackValue right, bool checkOverflow, bool asUnsigned)
		{
			IlTranslator.StackValue first = asUnsigned ? left.ToUnsigned() : left;
			double leftValue = first.ToDouble();
			IlTranslator.StackValue second = asUnsigned ? right.ToUnsigned() : right;
			double rightValue = second.ToDouble();
			return new IlTranslator.DoubleValue(leftValue + rightValue);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Double;
		}

		public override uint ToUInt32()
		{
			return (uint)this.value;
		}

		/// <summary>
		/// The product is taken in double, so a result beyond the double range becomes infinity
		/// rather than an error.
		/// </summary>
		public static IlTranslator.StackValue Multiply(IlTranslator.StackValue left, IlTranslator.StackValue right, bool checkOverflow, bool asUnsigned)
		{
			IlTranslator.StackValue first = asUnsigned ? left.ToUnsigned() : left;
			double leftValue = first.ToDouble();
			IlTranslator.StackValue second = asUnsigned ? right.ToUnsigned() : right;
			double rightValue = second.ToDouble();
			return new IlTranslator.DoubleValue(leftValue * rightValue);
		}

		public override void SetValueObject(object value)
		{
			// This is an unboxing cast, not a conversion, so value must be a boxed double; a boxed
			// float or int throws InvalidCastException.
			this.value = (double)value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.value;
		}

		public override object GetBoxedValue()
		{
			return this.value;
		}

		public override IntPtr ToIntPtr()
		{
			long result;
			if (IntPtr.Size == 4)
			{
				result = (int)this.value;
			}
			else
			{
				result = (long)this.value;
			}
			return new IntPtr(result);
		}

		public static IlTranslator.StackValue Negate(IlTranslator.StackValue operand)
		{
			return new IlTranslator.DoubleValue(-operand.ToDouble());
		}

		/// <summary>
		/// Same result codes as SingleValue.Compare, with both sides read at double precision.
		/// </summary>
		public static IlTranslator.StackValue Compare(IlTranslator.StackValue left, IlTranslator.StackValue right, bool asUnsigned)
		{
			IlTranslator.StackValue first = asUnsigned ? left.ToUnsigned() : left;
			double leftValue = first.ToDouble();
			IlTranslator.StackValue second = asUnsigned ? right.ToUnsigned() : right;
			double rightValue = second.ToDouble();
			int result;
			if (leftValue == rightValue)
			{
				result = 16;
			}
			else if (leftValue > rightValue)
			{
				result = 4;
			}
			else
			{
				result = 32;
			}
			return new IlTranslator.Int32Value(result);
		}

		public override long ToInt64()
		{
			return (long)this.value;
		}

		public override UIntPtr ToUIntPtr()
		{
			ulong result;
			// The branches are ordered the reverse of ToIntPtr but give the same split: uint
			// truncation in a 32-bit process, ulong otherwise.
			if (IntPtr.Size != 4)
			{
				result = (ulong)this.value;
			}
			else
			{
				result = (uint)this.value;
			}
			return new UIntPtr(result);
		}

		public override bool ToBoolean()
		{
			// Convert.ToBoolean treats any nonzero double as true, so only 0.0 and -0.0 give
			// false.
			return Convert.ToBoolean(this.value);
		}
	}

	/// <summary>
	/// Holds string data as a stack value; its type code is Object, not String, so callers that
	/// branch on GetTypeCode treat it as a reference.
	/// </summary>
	private sealed class StringLiteral : IlTranslator.ConvertibleValue
	{
		private string text;

		public StringLiteral(string text)
		{
			this.text = text;
		}

		public override void SetValueObject(object value)
		{
			string text;
			// A null argument is stored as null instead of going through Convert, so ToBoolean and
			// GetBoxedValue then report null.
			if (value == null)
			{
				text = null;
			}
			else
			{
				// Any other value is stored in its string form; a boxed 42 becomes "42".
				text = Convert.ToString(value);
			}
			this.text = text;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override bool ToBoolean()
		{
			// True for any non-null reference, whatever the string's length.
			return this.text != null;
		}

		public override string ToString()
		{
			return this.text;
		}

		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.StringLiteral(this.text);
		}

		public override object GetBoxedValue()
		{
			return this.text;
		}
	}

	/// <summary>
	/// Holds a 16-bit signed integer; conversions to wider signed types keep the sign, and
	/// conversions to unsigned types reinterpret it.
	/// </summary>
	private sealed class Int16Value : IlTranslator.StackValue
	{
		private short value;

		public Int16Value(short value)
		{
			this.value = value;
		}

		public override int ToInt32()
		{
			return this.value;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.value;
		}

		public override object GetBoxedValue()
		{
			return this.value;
		}

		public override short ToInt16()
		{
			return this.value;
		}

		public override byte ToByte()
		{
			return (byte)this.value;
		}

		public override void SetValueObject(object value)
		{
			// Convert.ToInt16 accepts any IConvertible in range and throws OverflowException for
			// values outside -32768 to 32767.
			this.value = Convert.ToInt16(value);
		}

		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.Int16Value(this.value);
		}

		public override uint ToUInt32()
		{
			// The cast sign-extends, so -1 becomes 4294967295 under the default unchecked context.
			return (uint)this.value;
		}

		/// <summary>
		/// Promotes through ToInt32, so a negative short keeps its sign in the resulting
		/// Int32Value.
		/// </summary>
		public override IlTranslator.ConvertibleValue ToInt32Value()
		{
			return new IlTranslator.Int32Value(this.ToInt32());
		}
	}

	private sealed partial class UInt16Value : IlTranslator.StackValue
	{
		private ushort value;

		public override IlTranslator.ConvertibleValue ToInt32Value()
		{
			return new IlTranslator.Int32Value(this.ToInt32());
		}

		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.UInt16Value(this.value);
		}

		public override object GetBoxedValue()
		{
			return this.value;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.value;
		}

		public override ushort ToUInt16()
		{
			return this.value;
		}

		public override short ToInt16()
		{
			// Values above 32767 wrap to negatives under the default unchecked context; 65535
			// becomes -1.
			return (short)this.value;
		}

		public override Type GetValueType()
		{
			return typeof(ushort);
		}

		public override byte ToByte()
		{
			return (byte)this.value;
		}

		public override void SetValueObject(object value)
		{
			// Convert.ToUInt16 throws OverflowException for negative values or values above 65535.
			this.value = Convert.ToUInt16(value);
		}

		public override int ToInt32()
		{
			return this.value;
		}

		public override uint ToUInt32()
		{
			return this.value;
		}
	}

	private sealed class BoolValue : IlTranslator.StackValue
	{
		private bool value;

		public BoolValue(bool value)
		{
			this.value = value;
		}

		public override void SetValueObject(object value)
		{
			// Convert.ToBoolean accepts any nonzero number as true as well as the strings "True"
			// and "False".
			this.value = Convert.ToBoolean(value);
		}

		public override int ToInt32()
		{
			// Maps true to 1 and false to 0; ToInt32Value depends on this mapping.
			return this.value ? 1 : 0;
		}

		public override object GetBoxedValue()
		{
			return this.value;
		}

		public override IlTranslator.ConvertibleValue ToInt32Value()
		{
			return new IlTranslator.Int32Value(this.ToInt32());
		}

		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.BoolValue(this.value);
		}

		public override Type GetValueType()
		{
			return typeof(bool);
		}
	}

	private sealed partial class CharValue : IlTranslator.StackValue
	{
		private char value;

		public override int ToInt32()
		{
			return this.value;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.value;
		}

		public override void SetValueObject(object value)
		{
			// Convert.ToChar accepts integers from 0 to 65535 and one-character strings; other
			// values throw.
			this.value = Convert.ToChar(value);
		}

		public override uint ToUInt32()
		{
			return this.value;
		}

		public override object GetBoxedValue()
		{
			return this.value;
		}

		public override ushort ToUInt16()
		{
			return this.value;
		}

		public override byte ToByte()
		{
			return (byte)this.value;
		}

		public override IlTranslator.ConvertibleValue ToInt32Value()
		{
			return new IlTranslator.Int32Value(this.ToInt32());
		}

		public override short ToInt16()
		{
			return (short)this.value;
		}

		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.CharValue(this.value);
		}

		public override Type GetValueType()
		{
			return typeof(char);
		}
	}

	private sealed partial class ByteValue : IlTranslator.StackValue
	{
		private byte value;

		public override ushort ToUInt16()
		{
			return this.value;
		}

		public override byte ToByte()
		{
			return this.value;
		}

		public override object GetBoxedValue()
		{
			return this.value;
		}

		public override Type GetValueType()
		{
			return typeof(byte);
		}

		public override IlTranslator.ConvertibleValue ToInt32Value()
		{
			return new IlTranslator.Int32Value(this.ToInt32());
		}

		public override void SetValueObject(object value)
		{
			this.value = Convert.ToByte(value);
		}

		public override sbyte ToSByte()
		{
			// Values above 127 wrap under the default unchecked context; 200 becomes -56.
			return (sbyte)this.value;
		}

		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.ByteValue(this.value);
		}

		/// <summary>
		/// Widening from byte to short, uint or int loses nothing, so these conversions are exact.
		/// </summary>
		public override short ToInt16()
		{
			return this.value;
		}

		public override uint ToUInt32()
		{
			return this.value;
		}

		public override int ToInt32()
		{
			return this.value;
		}
	}

	private sealed partial class SByteValue : IlTranslator.StackValue
	{
		private sbyte value;

		public override uint ToUInt32()
		{
			// Sign-extends, so -1 becomes 4294967295 under the default unchecked context.
			return (uint)this.value;
		}

		public override object GetBoxedValue()
		{
			return this.value;
		}

		public override byte ToByte()
		{
			// Keeps the low eight bits, so -1 becomes 255.
			return (byte)this.value;
		}

		public override int ToInt32()
		{
			return this.value;
		}

		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.SByteValue(this.value);
		}

		public override Type GetValueType()
		{
			return typeof(sbyte);
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.value;
		}

		public override short ToInt16()
		{
			return this.value;
		}

		public override IlTranslator.ConvertibleValue ToInt32Value()
		{
			return new IlTranslator.Int32Value(this.ToInt32());
		}

		public override sbyte ToSByte()
		{
			return this.value;
		}

		public override void SetValueObject(object value)
		{
			this.value = Convert.ToSByte(value);
		}
	}

	private sealed partial class UInt32Value : IlTranslator.StackValue
	{
		private uint value;

		public override sbyte ToSByte()
		{
			return (sbyte)this.value;
		}

		public override object GetBoxedValue()
		{
			return this.value;
		}

		public override uint ToUInt32()
		{
			return this.value;
		}

		public override int ToInt32()
		{
			// Reinterprets the bits under the default unchecked context; 3000000000 becomes
			// -1294967296, and ToInt32Value wraps that negative number.
			return (int)this.value;
		}

		public override IlTranslator.StackValue Clone()
		{
			return new IlTranslator.UInt32Value(this.value);
		}

		public override IlTranslator.ConvertibleValue ToInt32Value()
		{
			return new IlTranslator.Int32Value(this.ToInt32());
		}

		public override void SetValueObject(object value)
		{
			// Convert.ToUInt32 throws OverflowException for negative values or values above
			// uint.MaxValue.
			this.value = Convert.ToUInt32(value);
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.value;
		}

		public override byte ToByte()
		{
			return (byte)this.value;
		}

		public override short ToInt16()
		{
			return (short)this.value;
		}
	}

	private sealed partial class UInt64Value : IlTranslator.StackValue
	{
		private ulong RawValue;

		public override long ToInt64()
		{
			// Reinterprets the bits, so values above long.MaxValue become negative.
			return (long)this.RawValue;
		}

		public override uint ToUInt32()
		{
			// Keeps only the low 32 bits; 4294967297 becomes 1.
			return (uint)this.RawValue;
		}
	}
}
