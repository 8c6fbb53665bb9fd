/*
 * Implements the stack-value kinds an IL interpreter uses for pointers, value-type handles,
 * arrays, by-ref wrappers and a boxed wrapper. Pointer arithmetic and comparison pick a 32-bit or
 * 64-bit path from the type code of whichever operand is a PointerValue. Results are reboxed as
 * pointers of that operand's type. HandleOperand copies its struct field by field through
 * reflection, while ArrayValue and NestedValue copies share their referent. BoxedValue forwards
 * most reads with a memory barrier after them and writes with a barrier before.
 */
using System;
using System.Reflection;
using System.Threading;

public partial class ILInterpreter
{
    private sealed partial class PointerValue : ComplexValue
    {
        /// <summary>
        /// Only the subtraction sits inside checked(...), so checkOverflow affects the subtraction
        /// and not the later cast. For example, on the 32-bit unsigned path 0x10 - 0x20 unchecked
        /// wraps to 0xFFFFFFF0 and becomes -16. Checked, it throws OverflowException.
        /// </summary>
        public static unsafe StackValue SubtractPointers(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            // The pointer operand decides both the arithmetic width and the result type; the other
            // operand may be a plain integer.
            PointerValue pointer = left is PointerValue ? (PointerValue)left : (PointerValue)right;
            IntPtr result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int difference;
                if (isUnsigned)
                {
                    uint a = left.AsUInt32();
                    uint b = right.AsUInt32();
                    difference = checkOverflow ? (int)checked(a - b) : (int)(a - b);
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
                    ulong a = left.AsUInt64();
                    ulong b = right.AsUInt64();
                    difference = checkOverflow ? (long)checked(a - b) : (long)(a - b);
                }
                else
                {
                    long a = left.AsInt64();
                    long b = right.AsInt64();
                    difference = checkOverflow ? checked(a - b) : a - b;
                }
                result = new IntPtr(difference);
            }
            // The difference is reboxed with the pointer operand's type, so the result stays a
            // pointer even when one input was an integer.
            object boxed = Pointer.Box(result.ToPointer(), pointer.GetValueType());
            return new PointerValue(boxed, pointer.GetValueType());
        }

        /// <summary>
        /// Orders two operands as native integers and returns one of three single-bit codes wrapped
        /// in an Int32Value.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
        {
            const int less = 2;
            const int equal = 4;
            const int greater = 8;

            PointerValue pointer = left is PointerValue ? (PointerValue)left : (PointerValue)right;
            int result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint a = left.AsUInt32();
                    uint b = right.AsUInt32();
                    // Equality is tested first, so the a <= b test here acts as a strict
                    // less-than.
                    result = a == b ? equal : (a <= b ? less : greater);
                }
                else
                {
                    int a = left.AsInt32();
                    int b = right.AsInt32();
                    // Signedness matters here: with the 32-bit bit pattern 0xFFFFFFFF against 1,
                    // the signed path reads -1 and yields 2 (less), while the unsigned path yields
                    // 8 (greater).
                    result = a == b ? equal : (a <= b ? less : greater);
                }
            }
            else
            {
                if (isUnsigned)
                {
                    ulong a = left.AsUInt64();
                    ulong b = right.AsUInt64();
                    result = a == b ? equal : (a <= b ? less : greater);
                }
                else
                {
                    long a = left.AsInt64();
                    long b = right.AsInt64();
                    result = a == b ? equal : (a <= b ? less : greater);
                }
            }
            return new Int32Value(result);
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        /// <summary>
        /// Reads the stored boxed pointer directly rather than going through inner, which the
        /// numeric accessors use.
        /// </summary>
        public override unsafe void* AsPointer()
        {
            return Pointer.Unbox(boxed);
        }

        public override UIntPtr GetNativeUInt()
        {
            return inner.GetNativeUInt();
        }

        /// <summary>
        /// Mirrors SubtractPointers with addition. On the 64-bit signed path with checkOverflow,
        /// long.MaxValue + 1 throws OverflowException instead of wrapping to long.MinValue.
        /// </summary>
        public static unsafe StackValue AddPointers(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            PointerValue pointer = left is PointerValue ? (PointerValue)left : (PointerValue)right;
            IntPtr result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int sum;
                if (isUnsigned)
                {
                    uint a = left.AsUInt32();
                    uint b = right.AsUInt32();
                    sum = checkOverflow ? (int)checked(a + b) : (int)(a + b);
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
                    ulong a = left.AsUInt64();
                    ulong b = right.AsUInt64();
                    sum = checkOverflow ? (long)checked(a + b) : (long)(a + b);
                }
                else
                {
                    long a = left.AsInt64();
                    long b = right.AsInt64();
                    sum = checkOverflow ? checked(a + b) : a + b;
                }
                result = new IntPtr(sum);
            }
            // As with subtraction, the sum takes the pointer operand's type whichever side it was
            // on.
            object boxed = Pointer.Box(result.ToPointer(), pointer.GetValueType());
            return new PointerValue(boxed, pointer.GetValueType());
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        public override object ConvertTo(Type type, bool checkOverflow)
        {
            return inner.ConvertTo(type, checkOverflow);
        }

        public PointerValue(object pointer, Type type)
        {
            // The boxed pointer is kept for AsPointer. The converted value in inner serves all
            // numeric reads and conversions.
            boxed = pointer;
            pointerType = type;
            inner = FromPointer(pointer);
        }
    }

    private sealed partial class HandleOperand : ComplexValue
    {
        /// <summary>
        /// Holds either null or a boxed value type; SetValue refuses anything else.
        /// </summary>
        private object _value;

        public override void SetValue(object value)
        {
            // Null is accepted, but any reference-type object is rejected with ArgumentException.
            if (value != null && !(value is ValueType))
            {
                throw new ArgumentException();
            }
            _value = value;
        }

        /// <summary>
        /// Builds an independent box so changes made through the copy do not reach the original.
        /// Activator.CreateInstance makes a default instance, then every public and non-public
        /// instance field is copied across. The copy is shallow: fields holding references still
        /// point to the same objects. A null value copies as null.
        /// </summary>
        public override StackValue Copy()
        {
            object copy;
            if (_value == null)
            {
                copy = null;
            }
            else
            {
                Type type = _value.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                copy = Activator.CreateInstance(type);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    field.SetValue(copy, field.GetValue(_value));
                }
            }
            return new HandleOperand(copy);
        }

        public override object GetBoxedValue()
        {
            return _value;
        }
    }

    private sealed class ArrayValue : ComplexValue
    {
        /// <summary>
        /// May be null; AsBoolean treats null as false.
        /// </summary>
        private Array _array;

        /// <summary>
        /// The copy wraps the same Array instance, so element writes through either wrapper are
        /// visible through both.
        /// </summary>
        public override StackValue Copy()
        {
            return new ArrayValue(_array);
        }

        public override bool AsBoolean()
        {
            return _array != null;
        }

        public override void SetValue(object value)
        {
            // The cast throws InvalidCastException for a non-array value; null is allowed.
            _array = (Array)value;
        }

        public override Type GetValueType()
        {
            // Reports the general Array type whatever the element type of the held array.
            return typeof(Array);
        }

        public override object GetBoxedValue()
        {
            return _array;
        }

        public ArrayValue(Array array)
        {
            _array = array;
        }
    }

    /// <summary>
    /// Base for values that refer to storage rather than hold it; every subclass reports IsByRef as
    /// true.
    /// </summary>
    private abstract class MemoryAccessor : ComplexValue
    {
        protected MemoryAccessor()
        {
        }

        public override bool IsByRef()
        {
            return true;
        }
    }

    private sealed class NestedValue : MemoryAccessor
    {
        /// <summary>
        /// The referenced stack value; all members except AsBoolean and Copy read it without a null
        /// check.
        /// </summary>
        private StackValue _target;

        public override void SetFieldValue(FieldInfo field, object value)
        {
            _target.SetFieldValue(field, value);
        }

        public override void SetValue(object value)
        {
            _target.SetValue(value);
        }

        public override bool AsBoolean()
        {
            return _target != null;
        }

        public override StackValue Copy()
        {
            // Shares the same target, so writes made through the copy land in the same storage as
            // the original.
            return new NestedValue(_target);
        }

        public override Type GetValueType()
        {
            return _target.GetValueType();
        }

        public override object GetBoxedValue()
        {
            return _target.GetBoxedValue();
        }

        public NestedValue(StackValue target)
        {
            _target = target;
        }
    }

    /// <summary>
    /// Wraps another stack value. Reads take the value first and then issue a full memory barrier,
    /// and writes issue the barrier before storing. Type queries, IsByRef and AsComplex pass
    /// through without a barrier.
    /// </summary>
    private sealed class BoxedValue : ComplexValue
    {
        private StackValue _inner;

        public override float AsSingle()
        {
            float value = _inner.AsSingle();
            Thread.MemoryBarrier();
            return value;
        }

        public override ushort AsUInt16()
        {
            ushort value = _inner.AsUInt16();
            Thread.MemoryBarrier();
            return value;
        }

        public override void SetFieldValue(FieldInfo field, object value)
        {
            // The barrier comes before the write so that earlier memory operations cannot be
            // reordered past it.
            Thread.MemoryBarrier();
            _inner.SetFieldValue(field, value);
        }

        public override StackValue Copy()
        {
            // Copying is refused outright with InvalidOperationException.
            throw new InvalidOperationException();
        }

        public override short AsInt16()
        {
            short value = _inner.AsInt16();
            Thread.MemoryBarrier();
            return value;
        }

        public override ulong AsUInt64()
        {
            ulong value = _inner.AsUInt64();
            Thread.MemoryBarrier();
            return value;
        }

        public override uint AsUInt32()
        {
            uint value = _inner.AsUInt32();
            Thread.MemoryBarrier();
            return value;
        }

        public override bool IsByRef()
        {
            return _inner.IsByRef();
        }

        public override void SetValue(object value)
        {
            Thread.MemoryBarrier();
            _inner.SetValue(value);
        }

        public override int AsInt32()
        {
            int value = _inner.AsInt32();
            Thread.MemoryBarrier();
            return value;
        }

        public override double AsDouble()
        {
            double value = _inner.AsDouble();
            Thread.MemoryBarrier();
            return value;
        }

        public override long AsInt64()
        {
            long value = _inner.AsInt64();
            Thread.MemoryBarrier();
            return value;
        }

        public override bool AsBoolean()
        {
            bool value = _inner.AsBoolean();
            Thread.MemoryBarrier();
            return value;
        }

        public override object GetBoxedValue()
        {
            object value = _inner.GetBoxedValue();
            Thread.MemoryBarrier();
            return value;
        }

        public override TypeCode GetTypeCode()
        {
            // Type information is forwarded without a barrier, unlike the value reads.
            return _inner.GetTypeCode();
        }

        public override sbyte AsSByte()
        {
            sbyte value = _inner.AsSByte();
            Thread.MemoryBarrier();
            return value;
        }

        public override Type GetValueType()
        {
            return _inner.GetValueType();
        }

        public override byte AsByte()
        {
            byte value = _inner.AsByte();
            Thread.MemoryBarrier();
            return value;
        }

        public override ComplexValue AsComplex()
        {
            // Returns the wrapper itself rather than the inner value, so later operations still go
            // through the barriers.
            return this;
        }

        public BoxedValue(StackValue inner)
        {
            _inner = inner;
        }
    }

    private sealed partial class PairValue : MemoryAccessor
    {
        /// <summary>
        /// First of the two stack values the pair holds. As a MemoryAccessor the pair reports
        /// IsByRef as true.
        /// </summary>
        private StackValue _first;
        private StackValue _second;
    }
}
