/*
 * Wraps single primitive, string, object and pointer-sized values so that shared code can read,
 * replace and convert them through one set of virtual methods. Each wrapper keeps its value in one
 * private field, and its ToXxx methods change that value to the requested width with a C# cast.
 * Dereference gives back a fresh wrapper of the same kind. ToEmptyValue widens the type to
 * Int32Value, or to Int64Value for UInt64Value. The static Multiply, Compare and CreatePointer
 * methods take two operands and return a new wrapper holding the result.
 */
using System;
using System.Reflection;

public partial class Accessors
{
	private sealed partial class DoubleValue : AccessorBase
	{
		public static ValueBase Multiply(ValueBase left, ValueBase right, bool checkOverflow, bool isUnsigned)
		{
			ValueBase leftOperand = isUnsigned ? left.Resolve() : left;
			double leftValue = leftOperand.ToDouble();
			ValueBase rightOperand = isUnsigned ? right.Resolve() : right;
			double rightValue = rightOperand.ToDouble();
			double product = leftValue * rightValue;
			return new DoubleValue(product);
		}
	}

	private sealed class StringItem : AccessorBase
	{
		private string text;

		public override object GetValue()
		{
			return this.text;
		}

		public override void SetValue(object value)
		{
			// A null input stays null and is not converted. Any other input is turned into text
			// with Convert.ToString.
			this.text = value == null ? null : Convert.ToString(value);
		}

		public override bool ToBoolean()
		{
			// Any non-null string is true, whatever its contents.
			return this.text != null;
		}

		public override ValueBase Dereference()
		{
			return new StringItem(this.text);
		}

		public override string ToString()
		{
			return this.text;
		}

		public override TypeCode GetTypeCode()
		{
			// Reports Object, not String, so callers that branch on the type code treat this
			// wrapper like ObjectValue.
			return TypeCode.Object;
		}

		public StringItem(string value)
		{
			this.text = value;
		}
	}

	private sealed class Int16Value : ValueBase
	{
		private short shortValue;

		public override void SetValue(object value)
		{
			// Convert.ToInt16 throws when the input is out of range or cannot be converted, so the
			// field keeps its old value in that case.
			this.shortValue = Convert.ToInt16(value);
		}

		public override AccessorBase ToEmptyValue()
		{
			// Widens to a 32-bit wrapper. A short always fits in an int, so the value is kept
			// exactly.
			return new Int32Value(this.ToInt32());
		}

		public override uint ToUInt32()
		{
			// Negative values wrap in an unchecked context, for example -1 becomes 4294967295.
			return (uint)this.shortValue;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.shortValue;
		}

		public override ValueBase Dereference()
		{
			return new Int16Value(this.shortValue);
		}

		public override object GetValue()
		{
			return this.shortValue;
		}

		public override byte ToByte()
		{
			// Keeps the low 8 bits in an unchecked context, for example 300 becomes 44.
			return (byte)this.shortValue;
		}

		public override int ToInt32()
		{
			return this.shortValue;
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.shortValue;
		}

		public override short ToInt16()
		{
			return this.shortValue;
		}

		public Int16Value(short value)
		{
			this.shortValue = value;
		}
	}

	private sealed class UInt16Value : ValueBase
	{
		private ushort ushortValue;

		public override int ToInt32()
		{
			return this.ushortValue;
		}

		public override short ToInt16()
		{
			// Values above 32767 turn negative in an unchecked context, for example 65535 becomes
			// -1.
			return (short)this.ushortValue;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.ushortValue;
		}

		public override object GetValue()
		{
			return this.ushortValue;
		}

		public override void SetValue(object value)
		{
			this.ushortValue = Convert.ToUInt16(value);
		}

		public override ValueBase Dereference()
		{
			return new UInt16Value(this.ushortValue);
		}

		public override ushort ToUInt16()
		{
			return this.ushortValue;
		}

		public override byte ToByte()
		{
			return (byte)this.ushortValue;
		}

		public override uint ToUInt32()
		{
			return this.ushortValue;
		}

		public override AccessorBase ToEmptyValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public UInt16Value(ushort value)
		{
			this.ushortValue = value;
		}
	}

	private sealed partial class BoolValue : ValueBase
	{
		private bool boolValue;

		public override int ToInt32()
		{
			// true maps to 1 and false to 0, and ToEmptyValue reuses this mapping.
			return this.boolValue ? 1 : 0;
		}

		public override void SetValue(object value)
		{
			this.boolValue = Convert.ToBoolean(value);
		}

		public override object GetValue()
		{
			return this.boolValue;
		}

		public override AccessorBase ToEmptyValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public override ValueBase Dereference()
		{
			return new BoolValue(this.boolValue);
		}
	}

	private sealed class CharValue : ValueBase
	{
		private char charValue;

		public override Type ToType()
		{
			return typeof(char);
		}

		public override AccessorBase ToEmptyValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public override int ToInt32()
		{
			// Gives the UTF-16 code unit, for example 'A' becomes 65.
			return this.charValue;
		}

		public override short ToInt16()
		{
			return (short)this.charValue;
		}

		public override void SetValue(object value)
		{
			this.charValue = Convert.ToChar(value);
		}

		public override uint ToUInt32()
		{
			return this.charValue;
		}

		public override ushort ToUInt16()
		{
			return this.charValue;
		}

		public override ValueBase Dereference()
		{
			return new CharValue(this.charValue);
		}

		public override byte ToByte()
		{
			// Keeps only the low byte of the code unit in an unchecked context.
			return (byte)this.charValue;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.charValue;
		}

		public override object GetValue()
		{
			return this.charValue;
		}

		public CharValue(char value)
		{
			this.charValue = value;
		}
	}

	private sealed class ByteValue : ValueBase
	{
		private byte byteValue;

		public override int ToInt32()
		{
			return this.byteValue;
		}

		public override void SetValue(object value)
		{
			this.byteValue = Convert.ToByte(value);
		}

		public override object GetValue()
		{
			return this.byteValue;
		}

		public override ValueBase Dereference()
		{
			return new ByteValue(this.byteValue);
		}

		public override AccessorBase ToEmptyValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public override uint ToUInt32()
		{
			return this.byteValue;
		}

		public override byte ToByte()
		{
			return this.byteValue;
		}

		public override short ToInt16()
		{
			return this.byteValue;
		}

		public override ushort ToUInt16()
		{
			return this.byteValue;
		}

		public override sbyte ToSByte()
		{
			// Values above 127 wrap in an unchecked context, for example 200 becomes -56.
			return (sbyte)this.byteValue;
		}

		public ByteValue(byte value)
		{
			this.byteValue = value;
		}
	}

	private sealed class SByteValue : ValueBase
	{
		private sbyte sbyteValue;

		public override AccessorBase ToEmptyValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public override ushort ToUInt16()
		{
			// Negative values wrap in an unchecked context, for example -1 becomes 65535.
			return (ushort)this.sbyteValue;
		}

		public override byte ToByte()
		{
			return (byte)this.sbyteValue;
		}

		public override ValueBase Dereference()
		{
			return new SByteValue(this.sbyteValue);
		}

		public override void SetValue(object value)
		{
			this.sbyteValue = Convert.ToSByte(value);
		}

		public override object GetValue()
		{
			return this.sbyteValue;
		}

		public override short ToInt16()
		{
			return this.sbyteValue;
		}

		public override uint ToUInt32()
		{
			return (uint)this.sbyteValue;
		}

		public override int ToInt32()
		{
			return this.sbyteValue;
		}

		public override Type ToType()
		{
			return typeof(sbyte);
		}

		public override sbyte ToSByte()
		{
			return this.sbyteValue;
		}

		public SByteValue(sbyte value)
		{
			this.sbyteValue = value;
		}
	}

	private sealed partial class UInt32Value : ValueBase
	{
		private uint uintValue;

		public override sbyte ToSByte()
		{
			return (sbyte)this.uintValue;
		}

		public override Type ToType()
		{
			return typeof(uint);
		}

		public override uint ToUInt32()
		{
			return this.uintValue;
		}

		public override AccessorBase ToEmptyValue()
		{
			// ToInt32 reinterprets the bits, so 4294967295 is widened as -1.
			return new Int32Value(this.ToInt32());
		}

		public override short ToInt16()
		{
			return (short)this.uintValue;
		}

		public override ValueBase Dereference()
		{
			return new UInt32Value(this.uintValue);
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.uintValue;
		}

		public override int ToInt32()
		{
			// Values above int.MaxValue turn negative in an unchecked context.
			return (int)this.uintValue;
		}

		public override void SetValue(object value)
		{
			this.uintValue = Convert.ToUInt32(value);
		}

		public override byte ToByte()
		{
			return (byte)this.uintValue;
		}

		public override object GetValue()
		{
			return this.uintValue;
		}
	}

	private sealed partial class UInt64Value : ValueBase
	{
		private ulong ulongValue;

		public override object GetValue()
		{
			return this.ulongValue;
		}

		public override long ToInt64()
		{
			// Values above long.MaxValue turn negative in an unchecked context, and ToEmptyValue
			// passes that signed result on.
			return (long)this.ulongValue;
		}

		public override byte ToByte()
		{
			return (byte)this.ulongValue;
		}

		public override ValueBase Dereference()
		{
			return new UInt64Value(this.ulongValue);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.ulongValue;
		}

		public override ulong ToUInt64()
		{
			return this.ulongValue;
		}

		public override void SetValue(object value)
		{
			this.ulongValue = Convert.ToUInt64(value);
		}

		public override uint ToUInt32()
		{
			return (uint)this.ulongValue;
		}

		public override short ToInt16()
		{
			return (short)this.ulongValue;
		}

		public override AccessorBase ToEmptyValue()
		{
			// Unlike the narrower types, this widens to a 64-bit wrapper so that no upper bits are
			// lost.
			return new Int64Value(this.ToInt64());
		}

		public override int ToInt32()
		{
			return (int)this.ulongValue;
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.ulongValue;
		}
	}

	private sealed partial class ObjectValue : AccessorBase
	{
		private object boxed;

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override void SetValue(object value)
		{
			// Stores the reference as given, with no conversion.
			this.boxed = value;
		}

		public override ValueBase Dereference()
		{
			return new ObjectValue(this.boxed);
		}

		/// <summary>
		/// Builds an Int32Value from the two boxed values, which the caller then tests against the
		/// constants below.
		/// </summary>
		public static ValueBase Compare(ValueBase left, ValueBase right)
		{
			object leftValue = left.GetValue();
			object rightValue = right.GetValue();
			int result;
			// Object == compares references. Two separately boxed 5s are therefore not equal,
			// while two nulls are, and give 32.
			if (leftValue == rightValue)
			{
				result = 32;
			}
			else if (rightValue != null)
			{
				// Reached when the references differ and right is non-null, including the case
				// where left is null.
				result = 16;
			}
			else
			{
				// Only reached when left is non-null and right is null.
				result = 4;
			}
			return new Int32Value(result);
		}

		public override object GetValue()
		{
			return this.boxed;
		}

		public override bool ToBoolean()
		{
			// Any non-null reference is true.
			return this.boxed != null;
		}
	}

	private sealed partial class ArithmeticFactory : AccessorBase
	{
		/// <summary>
		/// Converted view of boxedValue. SetValue replaces both fields together so that the two
		/// stay in step.
		/// </summary>
		private ValueBase inner;

		private Type runtimeType;

		private object boxedValue;

		public override float ToSingle()
		{
			return this.inner.ToSingle();
		}

		/// <summary>
		/// Subtracts right from left and returns the difference as a boxed pointer. The pointer
		/// type comes from whichever operand is an ArithmeticFactory, with left tried first. If
		/// neither operand is one, the cast throws InvalidCastException.
		/// </summary>
		public static unsafe ValueBase CreatePointer(ValueBase left, ValueBase right, bool checkOverflow, bool isUnsigned)
		{
			ArithmeticFactory pointerOperand = left is ArithmeticFactory ? (ArithmeticFactory)left : (ArithmeticFactory)right;
			IntPtr address;
			// The arithmetic width follows GetTypeCode, which is 32-bit when IntPtr.Size is 4 and
			// 64-bit otherwise.
			if (pointerOperand.GetTypeCode() == TypeCode.UInt32)
			{
				int offset;
				if (isUnsigned)
				{
					uint leftValue = left.ToUInt32();
					uint rightValue = right.ToUInt32();
					// Unsigned subtraction then bit-cast to signed. For example, 4 - 8 without
					// checking gives 0xFFFFFFFC, which is -4. With checkOverflow set, it throws
					// OverflowException.
					uint difference = checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue);
					offset = unchecked((int)difference);
				}
				else
				{
					int leftValue = left.ToInt32();
					int rightValue = right.ToInt32();
					offset = checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue);
				}
				address = new IntPtr(offset);
			}
			else
			{
				long offset;
				if (isUnsigned)
				{
					ulong leftValue = left.ToUInt64();
					ulong rightValue = right.ToUInt64();
					ulong difference = checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue);
					offset = unchecked((long)difference);
				}
				else
				{
					long leftValue = left.ToInt64();
					long rightValue = right.ToInt64();
					// With checkOverflow set, a signed result outside the long range throws
					// OverflowException instead of wrapping.
					offset = checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue);
				}
				address = new IntPtr(offset);
			}
			void* pointer = address.ToPointer();
			// The raw address is boxed with Pointer.Box, using the type reported by the operand's
			// ToType.
			object boxedPointer = Pointer.Box(pointer, pointerOperand.ToType());
			return new ArithmeticFactory(boxedPointer, pointerOperand.ToType());
		}

		public override uint ToUInt32()
		{
			return this.inner.ToUInt32();
		}

		public override long ToInt64()
		{
			return this.inner.ToInt64();
		}

		public override bool ToBoolean()
		{
			// Tests the stored object, not the converted inner value.
			return this.boxedValue != null;
		}

		public override void SetValue(object value)
		{
			this.boxedValue = value;
			// Converted through FromObject so that the numeric conversion methods below can
			// delegate to inner.
			this.inner = FromObject(value);
		}

		public override object GetValue()
		{
			return this.boxedValue;
		}

		public override TypeCode GetTypeCode()
		{
			return IntPtr.Size == 4 ? TypeCode.UInt32 : TypeCode.UInt64;
		}

		public override double ToDouble()
		{
			return this.inner.ToDouble();
		}

		public override object ConvertTo(Type type, bool isUnsigned)
		{
			return this.inner.ConvertTo(type, isUnsigned);
		}
	}
}
