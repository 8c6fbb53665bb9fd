/*
 * Implements several stack-value wrappers used by ValueOps. ConvertedVariant does pointer-sized
 * add, subtract and compare, choosing 32- or 64-bit math from the process pointer size. Its add
 * and subtract rebox the resulting address as a reflection Pointer of the operand's native type.
 * The other wrappers hold a boxed value type, hold an array, forward to another StackValue, or put
 * memory barriers around forwarded reads and writes. Most ConvertedVariant conversions forward to
 * its converted field, while its pointer, value and truth tests use boxedValue.
 */
using System;
using System.Reflection;
using System.Threading;

public partial class ValueOps
{
    private sealed partial class ConvertedVariant : AccessorBase
    {
        /// <summary>
        /// Pointer-sized addition where at least one operand is a ConvertedVariant. The pointer's
        /// type code picks 32-bit math in a 32-bit process and 64-bit math otherwise. With
        /// checkOverflow, unsigned 0xFFFFFFFF + 1 throws OverflowException; without it, the sum
        /// wraps to 0.
        /// </summary>
        public static unsafe StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            // The left operand wins when both are pointers. If neither is one, the cast throws
            // InvalidCastException.
            ConvertedVariant pointer = left is ConvertedVariant ? (ConvertedVariant)left : (ConvertedVariant)right;
            IntPtr result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int sum;
                if (isUnsigned)
                {
                    uint a = left.AsUInt32();
                    uint b = right.AsUInt32();
                    sum = (int)(checkOverflow ? checked(a + b) : a + b);
                }
                else
                {
                    int a = left.AsInt32();
                    int b = right.AsInt32();
                    sum = checkOverflow ? checked(a + b) : a + b;
                }
                result = new IntPtr(sum);
            }
            else
            {
                long sum;
                if (isUnsigned)
                {
                    ulong a = left.ToUInt64();
                    ulong b = right.ToUInt64();
                    sum = (long)(checkOverflow ? checked(a + b) : a + b);
                }
                else
                {
                    long a = left.ToInt64();
                    long b = right.ToInt64();
                    sum = checkOverflow ? checked(a + b) : a + b;
                }
                result = new IntPtr(sum);
            }
            // The sum becomes a raw address boxed under the pointer's native type. Pointer.Box
            // throws ArgumentException unless that type is a pointer type.
            object boxed = Pointer.Box(result.ToPointer(), pointer.GetNativeType());
            return new ConvertedVariant(boxed, pointer.GetNativeType());
        }

        /// <summary>
        /// Mirrors Add with subtraction. Unsigned checked 0 - 1 throws OverflowException;
        /// unchecked, it wraps to all bits set.
        /// </summary>
        public static unsafe StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            ConvertedVariant pointer = left is ConvertedVariant ? (ConvertedVariant)left : (ConvertedVariant)right;
            IntPtr result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int difference;
                if (isUnsigned)
                {
                    uint a = left.AsUInt32();
                    uint b = right.AsUInt32();
                    difference = (int)(checkOverflow ? checked(a - b) : a - b);
                }
                else
                {
                    int a = left.AsInt32();
                    int b = right.AsInt32();
                    difference = checkOverflow ? checked(a - b) : a - b;
                }
                result = new IntPtr(difference);
            }
            else
            {
                long difference;
                if (isUnsigned)
                {
                    ulong a = left.ToUInt64();
                    ulong b = right.ToUInt64();
                    difference = (long)(checkOverflow ? checked(a - b) : a - b);
                }
                else
                {
                    long a = left.ToInt64();
                    long b = right.ToInt64();
                    difference = checkOverflow ? checked(a - b) : a - b;
                }
                result = new IntPtr(difference);
            }
            object boxed = Pointer.Box(result.ToPointer(), pointer.GetNativeType());
            return new ConvertedVariant(boxed, pointer.GetNativeType());
        }

        /// <summary>
        /// Returns -1, 0 or 1 as an Int32Value, not a pointer. Signedness changes the answer:
        /// 0xFFFFFFFF compared with 1 gives 1 when unsigned, but -1 when read as int.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
        {
            ConvertedVariant pointer = left is ConvertedVariant ? (ConvertedVariant)left : (ConvertedVariant)right;
            int result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint a = left.AsUInt32();
                    uint b = right.AsUInt32();
                    result = a == b ? 0 : (a <= b ? -1 : 1);
                }
                else
                {
                    int a = left.AsInt32();
                    int b = right.AsInt32();
                    result = a == b ? 0 : (a <= b ? -1 : 1);
                }
            }
            else
            {
                if (isUnsigned)
                {
                    ulong a = left.ToUInt64();
                    ulong b = right.ToUInt64();
                    result = a == b ? 0 : (a <= b ? -1 : 1);
                }
                else
                {
                    long a = left.ToInt64();
                    long b = right.ToInt64();
                    result = a == b ? 0 : (a <= b ? -1 : 1);
                }
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// A null box maps to address zero. The width of the result follows IntPtr.Size: an
        /// Int32Value in a 32-bit process, and a BranchOperands holding the 64-bit address
        /// otherwise.
        /// </summary>
        private static unsafe StackValue FromPointer(object boxed)
        {
            IntPtr address = boxed != null ? new IntPtr(Pointer.Unbox(boxed)) : IntPtr.Zero;
            if (IntPtr.Size == 4)
                return new Int32Value(address.ToInt32());
            return new BranchOperands(address.ToInt64());
        }

        /// <summary>
        /// This is what routes Add, Subtract and Compare to their 32-bit or 64-bit branch.
        /// </summary>
        public override TypeCode GetTypeCode() =>
            IntPtr.Size != 4 ? TypeCode.UInt64 : TypeCode.UInt32;

        public override double ToDouble() => converted.ToDouble();

        /// <summary>
        /// Unboxes the stored Pointer object to a raw address.
        /// </summary>
        public override unsafe void* AsPointer() => Pointer.Unbox(boxedValue);

        public override ulong ToUInt64() => converted.ToUInt64();

        public override object GetValue() => boxedValue;

        public override Type GetNativeType() => targetType;

        public override long ToInt64() => converted.ToInt64();

        public override float AsSingle() => converted.AsSingle();

        /// <summary>
        /// The clone shares the same boxed Pointer object and target type.
        /// </summary>
        public override StackValue Clone() =>
            new ConvertedVariant(boxedValue, targetType);

        public override short AsInt16() => converted.AsInt16();

        /// <summary>
        /// Truth depends only on whether a boxed object exists, not on the address inside it.
        /// </summary>
        public override bool ToBoolean() => boxedValue != null;

        public override object ConvertToType(Type type, bool strict) =>
            converted.ConvertToType(type, strict);

        public override ushort ToUInt16() => converted.ToUInt16();

        public override uint AsUInt32() => converted.AsUInt32();

        public override int AsInt32() => converted.AsInt32();

        public override byte ToByte() => converted.ToByte();

        public override IntPtr GetIntPtr() => converted.GetIntPtr();

        public override UIntPtr AsNativeUInt() => converted.AsNativeUInt();
    }

    /// <summary>
    /// Holds either null or a boxed value type. The constructor and SetValue both reject any
    /// reference-type object with ArgumentException.
    /// </summary>
    private sealed class BoxedValueReference : AccessorBase
    {
        object value;

        public BoxedValueReference(object value)
        {
            if (!(value == null || value is ValueType)) throw new ArgumentException();
            this.value = value;
        }

        public override object GetValue() => value;

        /// <summary>
        /// Copies the box so the clone is independent at the top level. It creates a fresh default
        /// instance of the same value type, then copies every public and non-public instance field
        /// by reflection. Fields that hold references still point to the same objects, and null
        /// clones to null.
        /// </summary>
        public override StackValue Clone()
        {
            object duplicate = null;
            if (value != null)
            {
                var type = value.GetType();
                var fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                duplicate = Activator.CreateInstance(type);
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i].SetValue(duplicate, fields[i].GetValue(value));
                }
            }
            return new BoxedValueReference(duplicate);
        }

        public override void SetValue(object Obj)
        {
            if (Obj != null && !(Obj is ValueType)) throw new ArgumentException();
            value = Obj;
        }
    }

    /// <summary>
    /// Wraps an Array reference.
    /// </summary>
    private sealed class ArgumentsOperand : AccessorBase
    {
        Array original;

        public ArgumentsOperand(Array original) =>
            this.original = original;

        public override object GetValue() =>
            original;

        /// <summary>
        /// Clones share one array, so element writes through either clone are seen by both.
        /// </summary>
        public override StackValue Clone() =>
            new ArgumentsOperand(original);

        public override void SetValue(object Obj)
        {
            // A non-array argument throws InvalidCastException; null is accepted.
            original = (Array)Obj;
        }

        public override bool ToBoolean() =>
            original != null;
    }

    private abstract class MemberAccessor : AccessorBase
    {
        protected MemberAccessor() {}

        /// <summary>
        /// Every subclass reports itself as null unless it overrides this.
        /// </summary>
        public override bool IsNull() => true;
    }

    private sealed partial class ReferenceValue : MemberAccessor
    {
        StackValue original;

        public override object GetValue() =>
            original.GetValue();

        public override Type GetNativeType()
        {
            return original.GetNativeType();
        }

        public override bool ToBoolean()
        {
            // Tests whether a wrapped StackValue exists, not the truth of its value.
            return original != null;
        }

        public override void SetValue(object Obj)
        {
            original.SetValue(Obj);
        }

        /// <summary>
        /// The clone wraps the same target, so SetValue or AssignField through either copy changes
        /// that shared target.
        /// </summary>
        public override StackValue Clone() =>
            new ReferenceValue(original);

        public override void AssignField(FieldInfo field, object to)
        {
            original.AssignField(field, to);
        }
    }

    private sealed partial class RootNode : AccessorBase
    {
        StackValue original;

        public override void SetValue(object obj)
        {
            // The barrier comes before the write, so earlier memory operations cannot move after
            // the store.
            Thread.MemoryBarrier();
            original.SetValue(obj);
        }

        /// <summary>
        /// Each read is followed by a barrier, so later memory operations cannot move ahead of the
        /// read.
        /// </summary>
        public override sbyte ToSByte() { var res = original.ToSByte(); Thread.MemoryBarrier(); return res; }

        /// <summary>
        /// Duplicating this node is refused with InvalidOperationException.
        /// </summary>
        public override StackValue Clone() =>
            throw new InvalidOperationException();

        public override uint AsUInt32() { var res = original.AsUInt32(); Thread.MemoryBarrier(); return res; }

        public override double ToDouble() { var res = original.ToDouble(); Thread.MemoryBarrier(); return res; }

        public override byte ToByte() { var res = original.ToByte(); Thread.MemoryBarrier(); return res; }
    }
}
