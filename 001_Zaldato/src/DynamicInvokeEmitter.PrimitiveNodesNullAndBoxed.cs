/*
 * Wraps single primitive values, strings, plain objects and boxed pointers as nodes that the
 * emitter can read, convert, clone and overwrite through one common set of overrides. Each numeric
 * node keeps exactly one field, reads it back through widening or explicit narrowing casts, and
 * parses assignments with Convert, so a wrong type or an out-of-range value fails in SetObject
 * rather than later. NullValue orders operands by reference identity and nullness.
 * BoxedValueAccessor adds or subtracts raw addresses in 32-bit or 64-bit arithmetic, chosen from
 * the pointer operand's type code, and wraps the result as a new boxed pointer.
 */
using System;
using System.Reflection;

public partial class DynamicInvokeEmitter
{
	private sealed partial class StringValue : ValueBase
	{
		public override object GetObject()
		{
			return stringValue;
		}

		public override void SetObject(object value)
		{
			// The null check keeps a null as null, because Convert.ToString(null) would return an
			// empty string instead.
			stringValue = value == null ? null : Convert.ToString(value);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override bool ToBoolean()
		{
			// Only a null string is false; any other string, whatever its content, counts as true.
			return stringValue != null;
		}

		public StringValue(string value)
		{
			stringValue = value;
		}
	}

	private sealed partial class Int16Node : IValue
	{
		private short shortValue;

		public override short ToInt16()
		{
			return shortValue;
		}

		public override byte ToByte()
		{
			// Explicit casts keep the low bits in an unchecked context, so 300 becomes 44 and -1
			// becomes 255.
			return (byte)shortValue;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)shortValue;
		}

		public override ValueBase ToEmptyValue()
		{
			// Widens the value to int before wrapping it, so -5 gives CompareResult(-5); every
			// small integer node below follows the same pattern.
			return new CompareResult(ToInt32());
		}

		public override ushort ToUInt16()
		{
			return (ushort)shortValue;
		}

		public override void SetObject(object value)
		{
			// Convert.ToInt16 throws OverflowException for values such as 40000 and
			// FormatException for unparseable strings, and a null gives 0.
			shortValue = Convert.ToInt16(value);
		}

		public override object GetObject()
		{
			return shortValue;
		}

		public override Type ResolveType()
		{
			return typeof(short);
		}

		public override IValue Clone()
		{
			return new Int16Node(shortValue);
		}

		public override int ToInt32()
		{
			return shortValue;
		}

		public override uint ToUInt32()
		{
			// Sign-extends before reinterpreting, so -1 becomes 4294967295.
			return (uint)shortValue;
		}
	}

	private sealed class UInt16Node : IValue
	{
		private ushort ushortValue;

		public override IValue Clone()
		{
			return new UInt16Node(ushortValue);
		}

		public override ValueBase ToEmptyValue()
		{
			return new CompareResult(ToInt32());
		}

		public override byte ToByte()
		{
			return (byte)ushortValue;
		}

		public override short ToInt16()
		{
			// Values above 32767 wrap, so 65535 becomes -1.
			return (short)ushortValue;
		}

		public override ushort ToUInt16()
		{
			return ushortValue;
		}

		public override object GetObject()
		{
			return ushortValue;
		}

		public override void SetObject(object value)
		{
			ushortValue = Convert.ToUInt16(value);
		}

		public override uint ToUInt32()
		{
			return ushortValue;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)ushortValue;
		}

		public override int ToInt32()
		{
			return ushortValue;
		}

		public UInt16Node(ushort value)
		{
			ushortValue = value;
		}
	}

	private sealed class BoolNode : IValue
	{
		private bool boolValue;

		public override int ToInt32()
		{
			// True maps to 1 and false to 0, which is also the value ToEmptyValue wraps.
			return boolValue ? 1 : 0;
		}

		public override IValue Clone()
		{
			return new BoolNode(boolValue);
		}

		public override object GetObject()
		{
			return boolValue;
		}

		public override void SetObject(object value)
		{
			boolValue = Convert.ToBoolean(value);
		}

		public override ValueBase ToEmptyValue()
		{
			return new CompareResult(ToInt32());
		}

		public BoolNode(bool value)
		{
			boolValue = value;
		}
	}

	private sealed class CharNode : IValue
	{
		private char charValue;

		public override object GetObject()
		{
			return charValue;
		}

		public override IValue Clone()
		{
			return new CharNode(charValue);
		}

		public override sbyte ToSByte()
		{
			// Only the low 8 bits survive, so a char with code 200 becomes -56.
			return (sbyte)charValue;
		}

		public override void SetObject(object value)
		{
			// Convert.ToChar accepts a one-character string or an integer in char range and throws
			// for anything else.
			charValue = Convert.ToChar(value);
		}

		public override ushort ToUInt16()
		{
			return charValue;
		}

		public override ValueBase ToEmptyValue()
		{
			return new CompareResult(ToInt32());
		}

		public override short ToInt16()
		{
			return (short)charValue;
		}

		public override int ToInt32()
		{
			return charValue;
		}

		public override byte ToByte()
		{
			return (byte)charValue;
		}

		public override Type ResolveType()
		{
			return typeof(char);
		}

		public override uint ToUInt32()
		{
			return charValue;
		}

		public CharNode(char value)
		{
			charValue = value;
		}
	}

	private sealed partial class ByteNode : IValue
	{
		private byte byteValue;

		public override short ToInt16()
		{
			return byteValue;
		}

		public override object GetObject()
		{
			return byteValue;
		}

		public override int ToInt32()
		{
			return byteValue;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)byteValue;
		}

		public override ushort ToUInt16()
		{
			return byteValue;
		}

		public override uint ToUInt32()
		{
			return byteValue;
		}

		public override IValue Clone()
		{
			return new ByteNode(byteValue);
		}

		public override byte ToByte()
		{
			return byteValue;
		}

		public override ValueBase ToEmptyValue()
		{
			return new CompareResult(ToInt32());
		}

		public override void SetObject(object value)
		{
			byteValue = Convert.ToByte(value);
		}
	}

	private sealed class SByteNode : IValue
	{
		private sbyte sbyteValue;

		public override ValueBase ToEmptyValue()
		{
			return new CompareResult(ToInt32());
		}

		public override byte ToByte()
		{
			return (byte)sbyteValue;
		}

		public override IValue Clone()
		{
			return new SByteNode(sbyteValue);
		}

		public override sbyte ToSByte()
		{
			return sbyteValue;
		}

		public override int ToInt32()
		{
			return sbyteValue;
		}

		public override uint ToUInt32()
		{
			// Sign-extends, so -1 becomes 4294967295, while positive values are unchanged.
			return (uint)sbyteValue;
		}

		public override void SetObject(object value)
		{
			sbyteValue = Convert.ToSByte(value);
		}

		public override Type ResolveType()
		{
			return typeof(sbyte);
		}

		public override ushort ToUInt16()
		{
			return (ushort)sbyteValue;
		}

		public override short ToInt16()
		{
			return sbyteValue;
		}

		public override object GetObject()
		{
			return sbyteValue;
		}

		public SByteNode(sbyte value)
		{
			sbyteValue = value;
		}
	}

	private sealed partial class UInt32Node : IValue
	{
		private uint uintValue;

		public override ValueBase ToEmptyValue()
		{
			return new CompareResult(ToInt32());
		}

		public override sbyte ToSByte()
		{
			return (sbyte)uintValue;
		}

		public override ushort ToUInt16()
		{
			return (ushort)uintValue;
		}

		public override object GetObject()
		{
			return uintValue;
		}

		public override int ToInt32()
		{
			// Reinterprets the bits, so 4294967295 becomes -1.
			return (int)uintValue;
		}

		public override byte ToByte()
		{
			return (byte)uintValue;
		}

		public override Type ResolveType()
		{
			return typeof(uint);
		}

		public override short ToInt16()
		{
			return (short)uintValue;
		}

		public override IValue Clone()
		{
			return new UInt32Node(uintValue);
		}

		public override uint ToUInt32()
		{
			return uintValue;
		}

		public override void SetObject(object value)
		{
			uintValue = Convert.ToUInt32(value);
		}
	}

	private sealed partial class UInt64Node : IValue
	{
		private ulong ulongValue;

		public override uint ToUInt32()
		{
			return (uint)ulongValue;
		}

		public override object GetObject()
		{
			return ulongValue;
		}

		public override byte ToByte()
		{
			return (byte)ulongValue;
		}

		public override ushort ToUInt16()
		{
			return (ushort)ulongValue;
		}

		public override short ToInt16()
		{
			return (short)ulongValue;
		}

		public override ulong ToUInt64()
		{
			return ulongValue;
		}

		public override ValueBase ToEmptyValue()
		{
			// Unlike the smaller nodes, it wraps a 64-bit Int64Value, so no bits are lost;
			// ulong.MaxValue arrives there as -1 through ToInt64.
			return new Int64Value(ToInt64());
		}

		public override Type ResolveType()
		{
			return typeof(ulong);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)ulongValue;
		}

		public override long ToInt64()
		{
			return (long)ulongValue;
		}

		public override void SetObject(object value)
		{
			ulongValue = Convert.ToUInt64(value);
		}

		public override IValue Clone()
		{
			return new UInt64Node(ulongValue);
		}

		public override int ToInt32()
		{
			return (int)ulongValue;
		}
	}

	private sealed partial class NullValue : ValueBase
	{
		private object objectValue;

		public override void SetObject(object value)
		{
			objectValue = value;
		}

		public static IValue CompareValues(IValue left, IValue right)
		{
			// Both operands are unwrapped to objects, so any node type can be compared here, not
			// only NullValue.
			object leftObject = left.GetObject();
			object rightObject = right.GetObject();
			int flags;
			// The == operator on object compares references, so two separate boxes that both hold
			// 5 do not count as Equal.
			if (leftObject == rightObject)
			{
				flags = CompareResult.Equal;
			}
			else if (rightObject != null)
			{
				flags = CompareResult.Less;
			}
			else
			{
				// Reached only when the right operand is null and the left is not.
				flags = CompareResult.Greater;
			}
			return new CompareResult(flags);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override IValue Clone()
		{
			// Copies the reference, so the clone and the original share the same wrapped object.
			return new NullValue(objectValue);
		}

		public override object GetObject()
		{
			return objectValue;
		}

		public override bool ToBoolean()
		{
			return objectValue != null;
		}
	}

	private sealed partial class BoxedValueAccessor : ValueBase
	{
		private IValue first;
		private Type valueType;
		private object boxedValue;

		public static unsafe IValue SubtractPointers(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			// One operand must be a BoxedValueAccessor; if the left is not, the right is cast,
			// which fails when it is of another type.
			BoxedValueAccessor pointer = left as BoxedValueAccessor ?? (BoxedValueAccessor)right;
			IntPtr address;
			// A UInt32 type code on the pointer selects 32-bit address arithmetic; any other code
			// uses 64-bit arithmetic.
			if (pointer.GetTypeCode() == TypeCode.UInt32)
			{
				int difference;
				if (isUnsigned)
				{
					uint leftValue = left.ToUInt32();
					uint rightValue = right.ToUInt32();
					// With checkOverflow, a borrow such as 2 - 3 throws OverflowException; without
					// it the result wraps to 4294967295, and the cast to int then yields -1.
					difference = (int)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
				}
				else
				{
					int leftValue = left.ToInt32();
					int rightValue = right.ToInt32();
					// The checked form throws when the signed difference leaves the int range, for
					// example int.MinValue - 1.
					difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				}
				address = new IntPtr(difference);
			}
			else
			{
				long difference;
				if (isUnsigned)
				{
					ulong leftValue = left.ToUInt64();
					ulong rightValue = right.ToUInt64();
					// The same rule in 64 bits: an unchecked 2 - 3 gives ulong.MaxValue, which
					// becomes -1 as a long.
					difference = (long)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
				}
				else
				{
					long leftValue = left.ToInt64();
					long rightValue = right.ToInt64();
					difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				}
				// The IntPtr constructor taking a long throws OverflowException in a 32-bit
				// process when the value does not fit.
				address = new IntPtr(difference);
			}
			// Pointer.Box needs a pointer type, so ResolveType on the pointer operand must return
			// one; the result keeps the pointer operand's type whichever side it came from.
			object boxed = Pointer.Box(address.ToPointer(), pointer.ResolveType());
			return new BoxedValueAccessor(boxed, pointer.ResolveType());
		}

		public static unsafe IValue AddPointers(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			BoxedValueAccessor pointer = left as BoxedValueAccessor ?? (BoxedValueAccessor)right;
			IntPtr address;
			// The sum follows the same width and signedness rules as SubtractPointers.
			if (pointer.GetTypeCode() == TypeCode.UInt32)
			{
				int sum;
				if (isUnsigned)
				{
					uint leftValue = left.ToUInt32();
					uint rightValue = right.ToUInt32();
					// Unsigned wrap-around is reinterpreted as int, so 0xFFFFFFFF + 2 unchecked
					// gives 1, while the checked form throws.
					sum = (int)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
				}
				else
				{
					int leftValue = left.ToInt32();
					int rightValue = right.ToInt32();
					sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
				}
				address = new IntPtr(sum);
			}
			else
			{
				long sum;
				if (isUnsigned)
				{
					ulong leftValue = left.ToUInt64();
					ulong rightValue = right.ToUInt64();
					// An unchecked 64-bit sum wraps modulo 2^64 before the cast to long; with
					// checkOverflow, a carry past ulong.MaxValue throws OverflowException.
					sum = (long)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
				}
				else
				{
					long leftValue = left.ToInt64();
					long rightValue = right.ToInt64();
					sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
				}
				address = new IntPtr(sum);
			}
			object boxed = Pointer.Box(address.ToPointer(), pointer.ResolveType());
			// A new accessor is returned; neither operand is modified.
			return new BoxedValueAccessor(boxed, pointer.ResolveType());
		}
	}
}
