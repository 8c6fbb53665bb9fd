/*
 * Typed value holders for an evaluation stack. Each wraps one primitive, string, object or
 * pointer, converts it to other widths with plain C# casts that truncate or reinterpret bits,
 * copies itself into a new holder, exposes its value boxed through GetRawValue, and is overwritten
 * in place by Assign through Convert. AsNumeric widens the small integer kinds, char and bool to
 * an Int32Value, and UInt64Value to a LongValue. Static two-operand helpers on DoubleValue,
 * ExceptionValue and PointerValue return a fresh holder; the comparison helpers encode their
 * outcome as Int32Value 32, 1 or 64.
 */
using System;
using System.Reflection;

public partial class BytecodeDecoder
{
	private sealed partial class DoubleValue : AccessorBase
	{
		public override IntPtr ToIntPtr()
		{
			// On a 4-byte pointer size the double goes through int, otherwise through long; the
			// fraction is dropped, so 3.9 gives an address of 3.
			if (IntPtr.Size != 4)
			{
				return new IntPtr((long)doubleValue);
			}
			return new IntPtr((int)doubleValue);
		}

		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			// When isUnsigned is set, each operand is passed through Identity before it is read as
			// a double. The product is computed in floating point, so 2.5 times 4 gives a
			// DoubleValue of 10.0.
			StackValue leftOperand = isUnsigned ? left.Identity() : left;
			double leftValue = leftOperand.ToDouble();
			StackValue rightOperand = isUnsigned ? right.Identity() : right;
			double rightValue = rightOperand.ToDouble();
			return new DoubleValue(leftValue * rightValue);
		}

		public override ulong ToUInt64()
		{
			// The fraction is discarded, so 7.8 becomes 7.
			return (ulong)doubleValue;
		}

		public override void Assign(object value)
		{
			doubleValue = (double)value;
		}

		public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
		{
			// Floating-point division never throws: 1.0 / 0.0 gives positive infinity and 0.0 /
			// 0.0 gives NaN.
			StackValue leftOperand = isUnsigned ? left.Identity() : left;
			double leftValue = leftOperand.ToDouble();
			StackValue rightOperand = isUnsigned ? right.Identity() : right;
			double rightValue = rightOperand.ToDouble();
			return new DoubleValue(leftValue / rightValue);
		}

		public override double ToDouble()
		{
			return doubleValue;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Double;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)doubleValue;
		}

		public override float ToSingle()
		{
			return (float)doubleValue;
		}

		public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
		{
			StackValue leftOperand = isUnsigned ? left.Identity() : left;
			double leftValue = leftOperand.ToDouble();
			StackValue rightOperand = isUnsigned ? right.Identity() : right;
			double rightValue = rightOperand.ToDouble();
			// Equal operands yield 32 and a greater left operand yields 1. Everything else yields
			// 64, including any NaN operand, because both == and > are false for NaN. For example,
			// 3 against 5 gives 64 and 5 against 3 gives 1.
			if (leftValue == rightValue)
			{
				return new Int32Value(32);
			}
			return new Int32Value(leftValue > rightValue ? 1 : 64);
		}
	}

	private sealed partial class StringNode : AccessorBase
	{
		private string text;

		public override bool ToBoolean()
		{
			// Any non-null string counts as true, including an empty one.
			return text != null;
		}

		public override void Assign(object value)
		{
			// Null is kept as null so that ToBoolean reports false. Any other value is formatted
			// by Convert.ToString.
			if (value == null)
			{
				text = null;
			}
			else
			{
				text = Convert.ToString(value);
			}
		}

		public override string ToString()
		{
			return text;
		}

		public override TypeCode GetTypeCode()
		{
			// Reports Object rather than String, so callers switching on the type code treat
			// strings like references.
			return TypeCode.Object;
		}

		public override StackValue Copy()
		{
			return new StringNode(text);
		}

		public override object GetRawValue()
		{
			return text;
		}

		public override Type GetValueType()
		{
			return typeof(string);
		}
	}

	private sealed class Int16Node : StackValue
	{
		private short int16Value;

		public Int16Node(short value)
		{
			int16Value = value;
		}

		public override AccessorBase AsNumeric()
		{
			return new Int32Value(ToInt32());
		}

		public override object GetRawValue()
		{
			return int16Value;
		}

		public override Type GetValueType()
		{
			return typeof(short);
		}

		public override uint ToUInt32()
		{
			// The short is sign-extended before being reinterpreted, so -1 becomes 4294967295.
			return (uint)int16Value;
		}

		public override int ToInt32()
		{
			return int16Value;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)int16Value;
		}

		public override ushort ToUInt16()
		{
			// Keeps the same 16 bits, so -1 becomes 65535.
			return (ushort)int16Value;
		}

		public override StackValue Copy()
		{
			return new Int16Node(int16Value);
		}

		public override short ToInt16()
		{
			return int16Value;
		}

		public override void Assign(object value)
		{
			int16Value = Convert.ToInt16(value);
		}

		public override byte ToByte()
		{
			return (byte)int16Value;
		}
	}

	private sealed class UInt16Node : StackValue
	{
		private ushort uint16Value;

		public UInt16Node(ushort value)
		{
			uint16Value = value;
		}

		public override void Assign(object value)
		{
			uint16Value = Convert.ToUInt16(value);
		}

		/// <summary>
		/// Zero-extends through ToInt32, so 65535 stays 65535 as an Int32Value.
		/// </summary>
		public override AccessorBase AsNumeric()
		{
			return new Int32Value(ToInt32());
		}

		public override Type GetValueType()
		{
			return typeof(ushort);
		}

		public override short ToInt16()
		{
			// Reinterprets the bits, so 65535 becomes -1.
			return (short)uint16Value;
		}

		public override uint ToUInt32()
		{
			return uint16Value;
		}

		public override StackValue Copy()
		{
			return new UInt16Node(uint16Value);
		}

		public override sbyte ToSByte()
		{
			// Keeps the low byte, so 300 becomes 44.
			return (sbyte)uint16Value;
		}

		public override ushort ToUInt16()
		{
			return uint16Value;
		}

		public override int ToInt32()
		{
			return uint16Value;
		}

		public override object GetRawValue()
		{
			return uint16Value;
		}

		public override byte ToByte()
		{
			return (byte)uint16Value;
		}
	}

	private sealed class BoolNode : StackValue
	{
		private bool booleanValue;

		public override void Assign(object value)
		{
			// Convert.ToBoolean treats any nonzero number as true and parses strings such as
			// "True".
			booleanValue = Convert.ToBoolean(value);
		}

		public override object GetRawValue()
		{
			return booleanValue;
		}

		public override StackValue Copy()
		{
			return new BoolNode(booleanValue);
		}

		public override AccessorBase AsNumeric()
		{
			return new Int32Value(ToInt32());
		}

		public override int ToInt32()
		{
			// True maps to 1 and false to 0, which is the value AsNumeric pushes.
			return booleanValue ? 1 : 0;
		}

		public BoolNode(bool value)
		{
			booleanValue = value;
		}
	}

	private sealed partial class CharNode : StackValue
	{
		private char charValue;

		public override StackValue Copy()
		{
			return new CharNode(charValue);
		}

		public override void Assign(object value)
		{
			charValue = Convert.ToChar(value);
		}

		public override object GetRawValue()
		{
			return charValue;
		}

		public override uint ToUInt32()
		{
			return charValue;
		}

		public override int ToInt32()
		{
			// The UTF-16 code unit is zero-extended, so 'A' gives 65.
			return charValue;
		}

		public override byte ToByte()
		{
			return (byte)charValue;
		}

		public override ushort ToUInt16()
		{
			return charValue;
		}

		public override AccessorBase AsNumeric()
		{
			return new Int32Value(ToInt32());
		}

		public override short ToInt16()
		{
			return (short)charValue;
		}

		public override sbyte ToSByte()
		{
			// Keeps only the low byte, so a char with code 233 gives -23.
			return (sbyte)charValue;
		}
	}

	private sealed partial class ByteNode : StackValue
	{
		private byte byteValue;

		public override object GetRawValue()
		{
			return byteValue;
		}

		public override short ToInt16()
		{
			return byteValue;
		}

		public override void Assign(object value)
		{
			byteValue = Convert.ToByte(value);
		}

		public override sbyte ToSByte()
		{
			// Reinterprets the byte, so 200 becomes -56. The other conversions in this class
			// zero-extend.
			return (sbyte)byteValue;
		}

		public override uint ToUInt32()
		{
			return byteValue;
		}

		public override StackValue Copy()
		{
			return new ByteNode(byteValue);
		}

		public override int ToInt32()
		{
			return byteValue;
		}

		public override ushort ToUInt16()
		{
			return byteValue;
		}

		public override byte ToByte()
		{
			return byteValue;
		}

		public override AccessorBase AsNumeric()
		{
			return new Int32Value(ToInt32());
		}
	}

	private sealed class SByteNode : StackValue
	{
		private sbyte sbyteValue;

		public override short ToInt16()
		{
			return sbyteValue;
		}

		public override ushort ToUInt16()
		{
			// Sign-extends and reinterprets, so -1 becomes 65535 here, 255 in ToByte and
			// 4294967295 in ToUInt32.
			return (ushort)sbyteValue;
		}

		public override sbyte ToSByte()
		{
			return sbyteValue;
		}

		public override byte ToByte()
		{
			return (byte)sbyteValue;
		}

		public override uint ToUInt32()
		{
			return (uint)sbyteValue;
		}

		public override AccessorBase AsNumeric()
		{
			return new Int32Value(ToInt32());
		}

		public override object GetRawValue()
		{
			return sbyteValue;
		}

		public override StackValue Copy()
		{
			return new SByteNode(sbyteValue);
		}

		public override int ToInt32()
		{
			// Sign-extends, so AsNumeric keeps -5 as -5.
			return sbyteValue;
		}

		public override void Assign(object value)
		{
			sbyteValue = Convert.ToSByte(value);
		}

		public SByteNode(sbyte value)
		{
			sbyteValue = value;
		}
	}

	private sealed partial class UInt32Value : StackValue
	{
		private uint uint32Value;

		public override short ToInt16()
		{
			return (short)uint32Value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)uint32Value;
		}

		public override int ToInt32()
		{
			// Reinterprets the bits, so 3000000000 becomes -1294967296. AsNumeric pushes that
			// signed value.
			return (int)uint32Value;
		}

		public override byte ToByte()
		{
			return (byte)uint32Value;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)uint32Value;
		}

		public override object GetRawValue()
		{
			return uint32Value;
		}

		public override void Assign(object value)
		{
			uint32Value = Convert.ToUInt32(value);
		}

		public override StackValue Copy()
		{
			return new UInt32Value(uint32Value);
		}

		public override AccessorBase AsNumeric()
		{
			return new Int32Value(ToInt32());
		}

		public override uint ToUInt32()
		{
			return uint32Value;
		}
	}

	private sealed partial class UInt64Value : StackValue
	{
		private ulong uint64Value;

		public override AccessorBase AsNumeric()
		{
			// Values above long.MaxValue come out negative, so ulong.MaxValue becomes a LongValue
			// of -1.
			return new LongValue(ToInt64());
		}

		public override int ToInt32()
		{
			// Narrowing casts keep the low bits, so 0x100000005 gives 5.
			return (int)uint64Value;
		}

		public override Type GetValueType()
		{
			return typeof(ulong);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)uint64Value;
		}

		public override StackValue Copy()
		{
			return new UInt64Value(uint64Value);
		}

		public override uint ToUInt32()
		{
			return (uint)uint64Value;
		}

		public override short ToInt16()
		{
			return (short)uint64Value;
		}

		public override object GetRawValue()
		{
			return uint64Value;
		}

		public override void Assign(object value)
		{
			uint64Value = Convert.ToUInt64(value);
		}

		public override ushort ToUInt16()
		{
			return (ushort)uint64Value;
		}

		public override byte ToByte()
		{
			return (byte)uint64Value;
		}

		public override long ToInt64()
		{
			return (long)uint64Value;
		}

		public override ulong ToUInt64()
		{
			return uint64Value;
		}
	}

	private sealed partial class ExceptionValue : AccessorBase
	{
		private object objectValue;

		public override bool ToBoolean()
		{
			// Any non-null object counts as true.
			return objectValue != null;
		}

		public override object GetRawValue()
		{
			return objectValue;
		}

		public override void Assign(object value)
		{
			objectValue = value;
		}

		public override StackValue Copy()
		{
			return new ExceptionValue(objectValue);
		}

		public static StackValue CompareObjects(StackValue left, StackValue right)
		{
			// The raw values are compared with object ==, which compares references. Two holders
			// whose GetRawValue boxes the same number separately therefore compare unequal.
			object leftValue = left.GetRawValue();
			object rightValue = right.GetRawValue();
			// Both null, or the same reference, yields 32. Otherwise a non-null right value yields
			// 64, and a null right value with a non-null left value yields 1.
			if (leftValue == rightValue)
			{
				return new Int32Value(32);
			}
			return new Int32Value(rightValue != null ? 64 : 1);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
	}

	private sealed partial class PointerValue : AccessorBase
	{
		private StackValue inner;

		private Type pointedType;

		private object boxedPointer;

		public unsafe override void* ToPointer()
		{
			// Unboxes the System.Reflection.Pointer held in boxedPointer back to a raw address.
			return Pointer.Unbox(boxedPointer);
		}

		public override double ToDouble()
		{
			// Numeric reads such as this one and ToSingle delegate to the inner value rather than
			// to the boxed pointer.
			return inner.ToDouble();
		}

		public unsafe static StackValue OffsetPointer(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			// Left is used if it is a PointerValue, otherwise right. If neither is one, the cast
			// throws InvalidCastException.
			PointerValue pointer = left is PointerValue ? (PointerValue)left : (PointerValue)right;
			// A pointer reporting UInt32 takes the 32-bit path; every other type code takes the
			// 64-bit path below.
			if (pointer.GetTypeCode() == TypeCode.UInt32)
			{
				int offset;
				if (isUnsigned)
				{
					// The result is always left minus right, whichever operand holds the pointer.
					// For example, 0x1000 and 0x10 give 0xFF0.
					uint leftValue = left.ToUInt32();
					uint rightValue = right.ToUInt32();
					if (checkOverflow)
					{
						// With checking on, unsigned underflow such as 5 minus 10 throws
						// OverflowException. Without checking it wraps to 4294967291, and the int
						// cast turns that into -5.
						offset = (int)checked(leftValue - rightValue);
					}
					else
					{
						offset = (int)(leftValue - rightValue);
					}
				}
				else
				{
					int leftValue = left.ToInt32();
					int rightValue = right.ToInt32();
					if (checkOverflow)
					{
						offset = checked(leftValue - rightValue);
					}
					else
					{
						offset = leftValue - rightValue;
					}
				}
				IntPtr address = new IntPtr(offset);
				// The new address is boxed with the source pointer's value type, so the result
				// keeps the pointed-to type.
				return new PointerValue(Pointer.Box(address.ToPointer(), pointer.GetValueType()), pointer.GetValueType());
			}
			long wideOffset;
			if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				ulong difference;
				if (checkOverflow)
				{
					difference = checked(leftValue - rightValue);
				}
				else
				{
					difference = leftValue - rightValue;
				}
				// Reinterprets the wrapped unsigned difference, so an unchecked 5 minus 10 becomes
				// -5.
				wideOffset = (long)difference;
			}
			else
			{
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				if (checkOverflow)
				{
					wideOffset = checked(leftValue - rightValue);
				}
				else
				{
					wideOffset = leftValue - rightValue;
				}
			}
			// In a 32-bit process, new IntPtr(long) throws OverflowException when the value does
			// not fit in an int.
			IntPtr wideAddress = new IntPtr(wideOffset);
			object box = Pointer.Box(wideAddress.ToPointer(), pointer.GetValueType());
			return new PointerValue(box, pointer.GetValueType());
		}

		public override float ToSingle()
		{
			return inner.ToSingle();
		}
	}
}
