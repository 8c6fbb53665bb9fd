/*
 * Holds a boxed unmanaged pointer together with its pointer type and an integer copy of its
 * address, and forwards most numeric conversions to that integer copy. Assign keeps the box and
 * rebuilds the integer through FromObject, which picks a 32- or 64-bit value by the process
 * pointer size. AddOffset and SubtractOffset accept the pointer on either side and do the
 * arithmetic at that same width. They box the resulting address as a new instance carrying the
 * pointer operand's type.
 */
using System;
using System.Reflection;

public partial class CallDispatcher
{
	private sealed partial class Comparer : AccessorBase
	{
		/// <summary>
		/// Integer form of the address, Int32-based on 32-bit processes and Int64-based otherwise;
		/// the As* conversions read it.
		/// </summary>
		private StackValue inner;

		/// <summary>
		/// Pointer type reported by GetValueType and carried into Copy and the offset results.
		/// </summary>
		private Type pointerType;

		/// <summary>
		/// The boxed pointer itself; GetRawValue, AsPointer and AsBoolean read it directly instead
		/// of the integer form.
		/// </summary>
		private object boxedValue;

		public override void Assign(object value)
		{
			boxedValue = value;
			// Both fields are refreshed together so the integer view keeps matching the box.
			inner = FromObject(value);
		}

		public override IntPtr ToIntPtr()
		{
			return inner.ToIntPtr();
		}

		public override object GetRawValue()
		{
			return boxedValue;
		}

		/// <summary>
		/// Reports the native pointer width as an unsigned code, and the offset methods use it to
		/// choose 32- or 64-bit arithmetic.
		/// </summary>
		public override TypeCode GetTypeCode()
		{
			if (IntPtr.Size != 4)
			{
				return TypeCode.UInt64;
			}
			return TypeCode.UInt32;
		}

		public override ulong AsUInt64()
		{
			return inner.AsUInt64();
		}

		public static unsafe StackValue AddOffset(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			// If left is not a Comparer, right is cast, and the cast throws InvalidCastException
			// when neither operand is one.
			Comparer pointer = left as Comparer ?? (Comparer)(object)right;
			IntPtr address;
			if (pointer.GetTypeCode() == TypeCode.UInt32)
			{
				int sum;
				if (unsigned)
				{
					uint leftValue = left.AsUInt32();
					uint rightValue = right.AsUInt32();
					// Example: 0xFFFFFFF0 + 0x20 wraps to 0x10 unchecked but throws
					// OverflowException when checkOverflow is set.
					sum = (int)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
				}
				else
				{
					int leftValue = left.AsInt32();
					int rightValue = right.AsInt32();
					sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
				}
				address = new IntPtr(sum);
			}
			else
			{
				long sum;
				if (unsigned)
				{
					ulong leftValue = left.AsUInt64();
					ulong rightValue = right.AsUInt64();
					sum = (long)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
				}
				else
				{
					long leftValue = left.AsInt64();
					long rightValue = right.AsInt64();
					sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
				}
				address = new IntPtr(sum);
			}
			// The result keeps the pointer operand's type, whichever side it came from.
			object boxed = Pointer.Box(address.ToPointer(), pointer.GetValueType());
			return new Comparer(boxed, pointer.GetValueType());
		}

		public static unsafe StackValue SubtractOffset(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			// Same operand selection as AddOffset, but the subtraction itself stays left minus
			// right.
			Comparer pointer = left is Comparer ? (Comparer)(object)left : (Comparer)(object)right;
			IntPtr address;
			if (pointer.GetTypeCode() == TypeCode.UInt32)
			{
				int difference;
				if (unsigned)
				{
					uint leftValue = left.AsUInt32();
					uint rightValue = right.AsUInt32();
					difference = (int)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
				}
				else
				{
					int leftValue = left.AsInt32();
					int rightValue = right.AsInt32();
					difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				}
				address = new IntPtr(difference);
			}
			else
			{
				long difference;
				if (unsigned)
				{
					ulong leftValue = left.AsUInt64();
					ulong rightValue = right.AsUInt64();
					// Unsigned example: 0x10 - 0x20 wraps to 0xFFFFFFFFFFFFFFF0 unchecked and
					// throws OverflowException when checked.
					difference = (long)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
				}
				else
				{
					long leftValue = left.AsInt64();
					long rightValue = right.AsInt64();
					difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				}
				address = new IntPtr(difference);
			}
			object boxed = Pointer.Box(address.ToPointer(), pointer.GetValueType());
			return new Comparer(boxed, pointer.GetValueType());
		}

		public override short AsInt16()
		{
			return inner.AsInt16();
		}

		/// <summary>
		/// Reads the address from the box, not from the integer form.
		/// </summary>
		public override unsafe void* AsPointer()
		{
			return Pointer.Unbox(boxedValue);
		}

		public override byte AsByte()
		{
			return inner.AsByte();
		}

		public override ushort AsUInt16()
		{
			return inner.AsUInt16();
		}

		public override double AsDouble()
		{
			return inner.AsDouble();
		}

		public override sbyte AsSByte()
		{
			return inner.AsSByte();
		}

		public override float AsSingle()
		{
			return inner.AsSingle();
		}

		public override object ConvertTo(Type targetType, bool isChecked)
		{
			return inner.ConvertTo(targetType, isChecked);
		}

		public override StackValue Copy()
		{
			return new Comparer(boxedValue, pointerType);
		}

		private static unsafe StackValue FromObject(object value)
		{
			// A null box becomes address zero rather than failing in Pointer.Unbox.
			IntPtr address = value == null ? IntPtr.Zero : new IntPtr(Pointer.Unbox(value));
			if (IntPtr.Size == 4)
			{
				return new BinaryFactory(address.ToInt32());
			}
			return new ComparisonOp(address.ToInt64());
		}

		public override Type GetValueType()
		{
			return pointerType;
		}

		public override int AsInt32()
		{
			return inner.AsInt32();
		}

		public override uint AsUInt32()
		{
			return inner.AsUInt32();
		}

		/// <summary>
		/// True for any non-null box, even one holding address zero.
		/// </summary>
		public override bool AsBoolean()
		{
			return boxedValue != null;
		}

		public override UIntPtr ToUIntPtr()
		{
			return inner.ToUIntPtr();
		}
	}
}
