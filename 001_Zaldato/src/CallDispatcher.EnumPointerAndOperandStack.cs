using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class CallDispatcher
{
    /// <summary>
    /// Value cell wrapping an enum value through its underlying integer cell.
    /// </summary>
    private sealed partial class EnumAccessor : BaseAccessor
    {
        /// <summary>
        /// Maps an enum onto a 32- or 64-bit integer cell chosen by its underlying type. Unsigned
        /// values keep their bit pattern, so a uint of 0xFFFFFFFF reads as -1 through Int32Value.
        /// Any other underlying type throws.
        /// </summary>
        private static StackValue WrapEnum(Enum value)
        {
            switch (value.GetTypeCode())
            {
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    return new Int32Value((int)Convert.ToUInt32(value));
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                    return new Int32Value(Convert.ToInt32(value));
                case TypeCode.UInt64:
                    return new Int64Value((long)Convert.ToUInt64(value));
                case TypeCode.Int64:
                    return new Int64Value(Convert.ToInt64(value));
                default:
                    throw new InvalidOperationException();
            }
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        /// <summary>
        /// Width follows the process pointer size. On 32-bit, AsInt32 feeds the 64-bit local, and
        /// IntPtr then narrows it back.
        /// </summary>
        public override IntPtr AsIntPtr()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = AsInt64();
            }
            else
            {
                value = AsInt32();
            }
            return new IntPtr(value);
        }

        public override StackValue Normalize()
        {
            return inner.Normalize();
        }

        /// <summary>
        /// On 32-bit, the uint is zero-extended into the ulong before UIntPtr takes it.
        /// </summary>
        public override UIntPtr ReadUIntPtr()
        {
            ulong value;
            if (IntPtr.Size != 4)
            {
                value = AsUInt64();
            }
            else
            {
                value = AsUInt32();
            }
            return new UIntPtr(value);
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override StackValue Copy()
        {
            return new EnumAccessor(enumValue);
        }

        public override object ConvertTo(Type type, bool strict)
        {
            return inner.ConvertTo(type, strict);
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override Type GetClrType()
        {
            return enumValue.GetType();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        /// <summary>
        /// Replaces both the enum and its integer cell together, so every As* read and GetTypeCode
        /// reflect the new value. A value that is not an Enum throws InvalidCastException on the
        /// cast.
        /// </summary>
        public override void SetObject(object value)
        {
            if (value == null)
            {
                throw new ArgumentException();
            }
            enumValue = (Enum)value;
            inner = WrapEnum(enumValue);
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }
    }

    /// <summary>
    /// Value cell reading and writing through an unmanaged pointer.
    /// </summary>
    private sealed partial class PointerAccessor : CompositeCellBase
    {
        private Type valueType;
        private IntPtr pointer;

        public override Type GetClrType()
        {
            return typeof(Pointer);
        }

        /// <summary>
        /// Only value types are marshalled back as a structure. For any other element type this
        /// throws, and callers use the typed reads instead.
        /// </summary>
        public override object AsObject()
        {
            if (!valueType.IsValueType)
            {
                throw new InvalidOperationException();
            }
            return Marshal.PtrToStructure(pointer, valueType);
        }

        public override short AsInt16()
        {
            return Marshal.ReadInt16(pointer);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Empty;
        }

        public override ulong AsUInt64()
        {
            return (ulong)Marshal.ReadInt64(pointer);
        }

        public override char AsChar()
        {
            return (char)Marshal.ReadInt16(pointer);
        }

        public override byte AsByte()
        {
            return Marshal.ReadByte(pointer);
        }

        public override StackValue Copy()
        {
            return new PointerAccessor(pointer, valueType);
        }

        public override long AsInt64()
        {
            return Marshal.ReadInt64(pointer);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)Marshal.ReadByte(pointer);
        }

        /// <summary>
        /// Reinterprets the raw 32 bits as a float without numeric conversion. For example,
        /// 0x3F800000 reads as 1.0f.
        /// </summary>
        public override float AsSingle()
        {
            byte[] bytes = BitConverter.GetBytes(Marshal.ReadInt32(pointer));
            return BitConverter.ToSingle(bytes, 0);
        }

        public override double AsDouble()
        {
            byte[] bytes = BitConverter.GetBytes(Marshal.ReadInt64(pointer));
            return BitConverter.ToDouble(bytes, 0);
        }

        /// <summary>
        /// When the target is a value type, the whole boxed value is marshalled as a structure,
        /// whatever its own type. Otherwise the value's own type code picks the write width.
        /// Unsigned and signed values of the same size are written as the same bit pattern.
        /// </summary>
        public override void SetObject(object value)
        {
            if (value == null)
            {
                throw new ArgumentException();
            }
            if (valueType.IsValueType)
            {
                Marshal.StructureToPtr(value, pointer, false);
                return;
            }
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Char:
                    Marshal.WriteInt16(pointer, Convert.ToChar(value));
                    return;
                case TypeCode.SByte:
                    Marshal.WriteByte(pointer, (byte)Convert.ToSByte(value));
                    return;
                case TypeCode.Byte:
                    Marshal.WriteByte(pointer, Convert.ToByte(value));
                    return;
                case TypeCode.Int16:
                    Marshal.WriteInt16(pointer, Convert.ToInt16(value));
                    return;
                case TypeCode.UInt16:
                    Marshal.WriteInt16(pointer, (short)Convert.ToUInt16(value));
                    return;
                case TypeCode.Int32:
                    Marshal.WriteInt32(pointer, Convert.ToInt32(value));
                    return;
                case TypeCode.UInt32:
                    Marshal.WriteInt32(pointer, (int)Convert.ToUInt32(value));
                    return;
                case TypeCode.Int64:
                    Marshal.WriteInt64(pointer, Convert.ToInt64(value));
                    return;
                case TypeCode.UInt64:
                    Marshal.WriteInt64(pointer, (long)Convert.ToUInt64(value));
                    return;
                case TypeCode.Single:
                    byte[] singleBytes = BitConverter.GetBytes(Convert.ToSingle(value));
                    Marshal.WriteInt32(pointer, BitConverter.ToInt32(singleBytes, 0));
                    return;
                case TypeCode.Double:
                    byte[] doubleBytes = BitConverter.GetBytes(Convert.ToDouble(value));
                    Marshal.WriteInt64(pointer, BitConverter.ToInt64(doubleBytes, 0));
                    return;
                default:
                    throw new ArgumentException();
            }
        }

        public override uint AsUInt32()
        {
            return (uint)Marshal.ReadInt32(pointer);
        }

        public override UIntPtr ReadUIntPtr()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = Marshal.ReadInt64(pointer);
            }
            else
            {
                // Casting to uint first zero-extends the 32-bit read, so 0xFFFFFFFF becomes
                // 4294967295 rather than sign-extending to all ones.
                value = (uint)Marshal.ReadInt32(pointer);
            }
            return new UIntPtr((ulong)value);
        }

        public override IntPtr AsIntPtr()
        {
            long value;
            if (IntPtr.Size == 4)
            {
                // The signed read sign-extends into long, which IntPtr accepts on 32-bit only
                // within the int range.
                value = Marshal.ReadInt32(pointer);
            }
            else
            {
                value = Marshal.ReadInt64(pointer);
            }
            return new IntPtr(value);
        }

        public override int AsInt32()
        {
            return Marshal.ReadInt32(pointer);
        }

        public override ushort AsUInt16()
        {
            return (ushort)Marshal.ReadInt16(pointer);
        }
    }

    /// <summary>
    /// A single protected range with its kind.
    /// </summary>
    private sealed partial class ClauseEntry
    {
        private int start;
        private int end;
        private byte kind;

        public int GetEnd()
        {
            return end;
        }

        public int GetStart()
        {
            return start;
        }

        public byte GetKind()
        {
            return kind;
        }
    }

    /// <summary>
    /// Group of clause entries sharing a weight and depth.
    /// </summary>
    private sealed partial class Bucket
    {
        private List<ClauseEntry> segments;
        private int depth;
        private int weight;

        public int GetDepth()
        {
            return depth;
        }

        public void Append(byte kind, int start, int end)
        {
            segments.Add(new ClauseEntry(kind, start, end));
        }

        public int GetWeight()
        {
            return weight;
        }

        public List<ClauseEntry> GetSegments()
        {
            return segments;
        }

        /// <summary>
        /// Orders by ascending weight. On equal weight the operands are swapped, so a deeper bucket
        /// ranks before a shallower one. A null other always ranks lower.
        /// </summary>
        public int Compare(Bucket other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = weight.CompareTo(other.GetWeight());
            if (result == 0)
            {
                result = other.GetDepth().CompareTo(depth);
            }
            return result;
        }
    }

    /// <summary>
    /// Value cell backed by an accessor stored in a reflected field.
    /// </summary>
    private sealed partial class FieldAccessor : CompositeCellBase
    {
        private object target;
        private FieldInfo field;

        /// <summary>
        /// The field must hold an Accessor. The value must be a boxed int, because unboxing any
        /// other type throws InvalidCastException.
        /// </summary>
        public override void SetObject(object value)
        {
            Accessor accessor = (Accessor)field.GetValue(target);
            accessor.Apply((int)value);
        }

        public override StackValue Copy()
        {
            return new FieldAccessor(field, target);
        }

        /// <summary>
        /// The result is whatever GetPosition returns, boxed.
        /// </summary>
        public override object AsObject()
        {
            Accessor accessor = (Accessor)field.GetValue(target);
            return accessor.GetPosition();
        }
    }

    private abstract class Accessor
    {
        public abstract void Apply(int value);

        public abstract int GetPosition();

        protected Accessor()
        {
        }
    }

    /// <summary>
    /// Keeps buckets ordered and tracks the selected ones on a stack.
    /// </summary>
    private sealed class BucketCursor : Accessor
    {
        private Stack<int> indexStack;
        private List<Bucket> buckets;

        /// <summary>
        /// Pushes the index of every bucket whose weight equals the value, in list order. The last
        /// match is the one PeekBucket and PopBucket see first. If nothing matches, the stack is
        /// left unchanged.
        /// </summary>
        public override void Apply(int value)
        {
            for (int i = 0; i < buckets.Count; i++)
            {
                if (buckets[i].GetWeight() == value)
                {
                    indexStack.Push(i);
                }
            }
        }

        /// <summary>
        /// Always reports zero. It is not tied to the stack contents.
        /// </summary>
        public override int GetPosition()
        {
            return 0;
        }

        /// <summary>
        /// Throws if no index has been pushed. Indexes on the stack refer to list positions, so an
        /// insert made by AddEntry after a push shifts which bucket they name.
        /// </summary>
        public Bucket PeekBucket()
        {
            return buckets[indexStack.Peek()];
        }

        public int StackDepth()
        {
            return indexStack.Count;
        }

        public Bucket PopBucket()
        {
            return buckets[indexStack.Pop()];
        }

        /// <summary>
        /// Reuses a bucket only when both weight and depth match. Otherwise a new bucket is ranked
        /// into place, so entries with the same weight and a different depth stay in separate
        /// buckets.
        /// </summary>
        public void AddEntry(int weight, int depth, byte kind, int start, int end)
        {
            Bucket bucket = null;
            for (int i = 0; i < buckets.Count; i++)
            {
                Bucket candidate = buckets[i];
                if (candidate.GetWeight() == weight && candidate.GetDepth() == depth)
                {
                    bucket = candidate;
                    break;
                }
            }
            if (bucket == null)
            {
                bool inserted = false;
                bucket = new Bucket(weight, depth);
                for (int i = 0; i < buckets.Count; i++)
                {
                    // Buckets stay ascending by weight and, within equal weight, descending by
                    // depth. A new bucket goes before the first one it ranks below, or at the end
                    // if there is none.
                    if (bucket.Compare(buckets[i]) < 0)
                    {
                        buckets.Insert(i, bucket);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted)
                {
                    buckets.Add(bucket);
                }
            }
            bucket.Append(kind, start, end);
        }
    }

    /// <summary>
    /// Operand stack of value cells.
    /// </summary>
    private sealed partial class OperandStack : Accessor
    {
        private int index;
        private List<StackValue> items;

        /// <summary>
        /// Inserts the given count of null slots at the bottom, pushing existing items upward.
        /// Index then holds that count. Zero or a negative value inserts nothing.
        /// </summary>
        public override void Apply(int value)
        {
            index = value;
            for (int i = 0; i < index; i++)
            {
                items.Insert(0, null);
            }
        }

        /// <summary>
        /// A negative position counts back from the top: -1 with five items becomes 3, one below
        /// the top, not the top itself. A non-negative position is used as an absolute index.
        /// </summary>
        public StackValue Replace(int position, StackValue value)
        {
            if (position < 0)
            {
                position = position + (items.Count - 1);
            }
            items[position] = value;
            return value;
        }

        /// <summary>
        /// Throws when the stack is empty, since last becomes -1.
        /// </summary>
        public StackValue RemoveLast()
        {
            int last = items.Count - 1;
            StackValue value = items[last];
            items.RemoveAt(last);
            return value;
        }

        public StackValue PeekLast()
        {
            return items[items.Count - 1];
        }

        public OperandStack()
        {
            items = new List<StackValue>();
        }
    }
}
