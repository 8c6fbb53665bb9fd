/*
 * Decodes a compact byte-encoded type descriptor into a resolved type and a type-argument list,
 * pins objects for native access, and models values as ConvertibleValue subclasses that do 32- and
 * 64-bit integer arithmetic. ConvertibleValue gives Convert-based defaults for each numeric
 * conversion, and Int32Value and Int64Value override them with direct casts on their stored field.
 * The static operators on the integer classes read both operands through the virtual conversions,
 * so any ConvertibleValue subclass can be an operand. Each operator returns a new value object and
 * leaves its inputs unchanged, with flags choosing unsigned reinterpretation and overflow checking
 * per call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class ValueOperations
{
    private sealed partial class LoadedType
    {
        /// <summary>
        /// Reads one descriptor from data: a kind byte, an optional count, then type references
        /// resolved against module in the order the kind's layout dictates. Earlier values of
        /// ResolvedType or TypeArguments are left as they were when the chosen layout does not
        /// assign them.
        /// </summary>
        public void Decode(byte[] data, Module module)
        {
            ByteReader reader = new ByteReader(data);
            // The whole byte is kept as CurrentRecord, including the flag bit tested next, so
            // later checks of CurrentRecord see both the flag and the layout selector.
            CurrentRecord = (MarshalKind)reader.ReadByte();
            // Bit 0x10 says an extra count follows the kind byte; it must be read before any type
            // tokens because the reader is strictly sequential.
            if (((int)CurrentRecord & 0x10) != 0)
            {
                Count = reader.ReadVarUInt();
            }

            // Only the low four bits choose the layout, so a kind byte of 0x16 has the count flag
            // set and still takes the single-type path of case 6.
            switch ((int)CurrentRecord & 0xF)
            {
                // Layout with a single type reference and no argument list; TypeArguments is not
                // assigned here.
                case 6:
                    ResolvedType = reader.ReadType(module);
                    return;
                // Layouts that hold only an argument list, with no leading resolved type.
                case 7:
                case 10:
                {
                    // The length prefix comes before the types it counts; a length of 0 yields an
                    // empty array rather than null.
                    uint argumentCount = reader.ReadVarUInt();
                    TypeArguments = new Type[(int)argumentCount];
                    for (int i = 0; i < argumentCount; i++)
                    {
                        TypeArguments[i] = reader.ReadType(module);
                    }
                    return;
                }
                // General layout: argument count, then the resolved type, then the arguments. The
                // count is read before the resolved type even though the array is built after it.
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 8:
                case 9:
                case 11:
                {
                    uint argumentCount = reader.ReadVarUInt();
                    ResolvedType = reader.ReadType(module);
                    TypeArguments = new Type[(int)argumentCount];
                    for (int i = 0; i < argumentCount; i++)
                    {
                        TypeArguments[i] = reader.ReadType(module);
                    }
                    return;
                }
                // Low-nibble values 12 to 15 have no layout and are rejected with a COM error
                // carrying a fixed HRESULT.
                default:
                    throw new COMException(null, unchecked((int)0x80131239));
            }
        }

        /// <summary>
        /// Returns the array itself, not a copy, so a caller that writes to it changes this
        /// descriptor; it stays null if no list layout has been decoded.
        /// </summary>
        public Type[] GetTypeArguments()
        {
            return TypeArguments;
        }
    }

    /// <summary>
    /// Keeps every handle it pins so that one Dispose call unpins them all; addresses from Pin are
    /// only meaningful until then.
    /// </summary>
    private sealed class PinnedHandles : IDisposable
    {
        private List<GCHandle> handles;

        public PinnedHandles()
        {
            handles = new List<GCHandle>();
        }

        /// <summary>
        /// Freeing and then clearing the list makes a second Dispose a no-op instead of freeing the
        /// same handles twice.
        /// </summary>
        public void Dispose()
        {
            foreach (GCHandle handle in handles)
            {
                handle.Free();
            }
            handles.Clear();
        }

        /// <summary>
        /// Returns the address of the pinned object's data. The object cannot move until Dispose,
        /// so the pointer remains stable for native calls made in between.
        /// </summary>
        public IntPtr Pin(object target)
        {
            GCHandle handle = GCHandle.Alloc(target, GCHandleType.Pinned);
            handles.Add(handle);
            return handle.AddrOfPinnedObject();
        }
    }

    private abstract partial class ConvertibleValue
    {
        public abstract object GetValue();

        public abstract void SetValue(object value);

        public abstract ConvertibleValue Clone();

        public virtual double ToDouble()
        {
            return Convert.ToDouble(GetValue());
        }

        public virtual byte ToByte()
        {
            return Convert.ToByte(GetValue());
        }

        public virtual bool ToBoolean()
        {
            return Convert.ToBoolean(GetValue());
        }

        /// <summary>
        /// Defaults to false; subclasses override it to report that they carry a value.
        /// </summary>
        public virtual bool HasValue()
        {
            return false;
        }

        /// <summary>
        /// Returns the same instance by default; Int32Value overrides this to return a new unsigned
        /// view.
        /// </summary>
        public virtual ConvertibleValue AsValue()
        {
            return this;
        }

        /// <summary>
        /// A null payload gives a null string rather than an empty one.
        /// </summary>
        public override string ToString()
        {
            object value = GetValue();
            if (value == null)
            {
                return null;
            }
            return Convert.ToString(value);
        }

        public virtual short ToInt16()
        {
            return Convert.ToInt16(GetValue());
        }

        public virtual long ToInt64()
        {
            return Convert.ToInt64(GetValue());
        }

        /// <summary>
        /// Writes into the object returned by GetValue; if that object is a boxed struct, the write
        /// lands on that boxed copy.
        /// </summary>
        public virtual void SetField(FieldInfo field, object value)
        {
            object target = GetValue();
            field.SetValue(target, value);
        }

        public virtual sbyte ToSByte()
        {
            return Convert.ToSByte(GetValue());
        }

        /// <summary>
        /// The default throws; AccessorBase overrides it to return itself, so only accessor-derived
        /// values support this conversion.
        /// </summary>
        public virtual AccessorBase ToEmptyValue()
        {
            throw new InvalidOperationException();
        }

        public virtual uint ToUInt32()
        {
            return Convert.ToUInt32(GetValue());
        }

        public virtual Type GetSystemType()
        {
            throw new InvalidOperationException();
        }

        public virtual TypeCode GetTypeCode()
        {
            throw new InvalidOperationException();
        }

        public virtual ulong ToUInt64()
        {
            return Convert.ToUInt64(GetValue());
        }

        public virtual char ToChar()
        {
            return Convert.ToChar(GetValue());
        }

        public virtual int ToInt32()
        {
            return Convert.ToInt32(GetValue());
        }

        public virtual ushort ToUInt16()
        {
            return Convert.ToUInt16(GetValue());
        }

        public virtual object ConvertTo(Type targetType, bool isUnsigned)
        {
            throw new InvalidOperationException();
        }

        public virtual unsafe void* ToPointer()
        {
            throw new InvalidOperationException();
        }

        public virtual float ToSingle()
        {
            return Convert.ToSingle(GetValue());
        }
    }

    /// <summary>
    /// Shared base for the concrete value kinds; reports TypeCode.Empty unless a subclass gives a
    /// more specific code.
    /// </summary>
    private abstract class AccessorBase : ConvertibleValue
    {
        protected AccessorBase()
        {
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Empty;
        }

        public override AccessorBase ToEmptyValue()
        {
            return this;
        }
    }

    /// <summary>
    /// 32-bit signed value; conversions are plain casts on the stored int rather than Convert
    /// calls, so narrowing keeps the low bits instead of range-checking.
    /// </summary>
    private sealed class Int32Value : AccessorBase
    {
        private int value;

        public Int32Value(int value)
        {
            this.value = value;
        }

        public override int ToInt32()
        {
            return value;
        }

        public override float ToSingle()
        {
            return value;
        }

        /// <summary>
        /// Goes through uint first, so the value is zero-extended: -1 becomes 4294967295, not
        /// 18446744073709551615.
        /// </summary>
        public override ulong ToUInt64()
        {
            return (uint)value;
        }

        public override sbyte ToSByte()
        {
            // Keeps the low 8 bits: 300 becomes 44.
            return (sbyte)value;
        }

        public override short ToInt16()
        {
            return (short)value;
        }

        public override ConvertibleValue Clone()
        {
            return new Int32Value(value);
        }

        public override double ToDouble()
        {
            return value;
        }

        public override ushort ToUInt16()
        {
            return (ushort)value;
        }

        public static ConvertibleValue BitwiseXor(ConvertibleValue left, ConvertibleValue right)
        {
            return new Int32Value(left.ToInt32() ^ right.ToInt32());
        }

        public override UIntPtr ToNativeUInt()
        {
            return new UIntPtr((uint)value);
        }

        /// <summary>
        /// Remainder on 32 bits, with isUnsigned choosing whether the operands are read as uint or
        /// int. A divisor of 0 throws DivideByZeroException on either path.
        /// </summary>
        public static ConvertibleValue Remainder(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint dividend = left.ToUInt32();
                uint divisor = right.ToUInt32();
                // The unsigned result is stored back into the int by bit reinterpretation, so a
                // result of 4000000000 is held as -294967296.
                return new Int32Value(unchecked((int)(dividend % divisor)));
            }
            int signedDividend = left.ToInt32();
            int signedDivisor = right.ToInt32();
            return new Int32Value(signedDividend % signedDivisor);
        }

        public static ConvertibleValue ShiftLeft(ConvertibleValue left, ConvertibleValue right)
        {
            int operand = left.ToInt32();
            int count = right.ToInt32();
            // Only the low five bits of the count are used, so a count of 33 shifts by 1.
            return new Int32Value(operand << (count & 31));
        }

        public override char ToChar()
        {
            return (char)value;
        }

        public static ConvertibleValue BitwiseAnd(ConvertibleValue left, ConvertibleValue right)
        {
            return new Int32Value(left.ToInt32() & right.ToInt32());
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }

        public override Type GetSystemType()
        {
            return typeof(int);
        }

        /// <summary>
        /// Addition with the signedness and overflow policy given by the caller. When checkOverflow
        /// is true, an out-of-range sum throws OverflowException; otherwise it wraps.
        /// </summary>
        public static ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                // Unsigned example: 4294967295 + 1 throws when checked and wraps to 0 when
                // unchecked, and either way the bits are stored as an int.
                result = unchecked((int)(checkOverflow ? checked(a + b) : unchecked(a + b)));
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = checkOverflow ? checked(a + b) : unchecked(a + b);
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// Integer division truncating toward zero on the signed path; a zero divisor throws
        /// DivideByZeroException.
        /// </summary>
        public static ConvertibleValue Divide(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint dividend = left.ToUInt32();
                uint divisor = right.ToUInt32();
                result = unchecked((int)(dividend / divisor));
            }
            else
            {
                int dividend = left.ToInt32();
                int divisor = right.ToInt32();
                result = dividend / divisor;
            }
            return new Int32Value(result);
        }

        public override object GetValue()
        {
            return value;
        }

        /// <summary>
        /// Multiplication with the same overflow and signedness rules as Add; for example, unsigned
        /// 65536 * 65536 throws when checked and wraps to 0 otherwise.
        /// </summary>
        public static ConvertibleValue Multiply(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                result = unchecked((int)(checkOverflow ? checked(a * b) : unchecked(a * b)));
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = checkOverflow ? checked(a * b) : unchecked(a * b);
            }
            return new Int32Value(result);
        }

        public static ConvertibleValue Negate(ConvertibleValue operand)
        {
            return new Int32Value(-operand.ToInt32());
        }

        public static ConvertibleValue BitwiseNot(ConvertibleValue operand)
        {
            return new Int32Value(~operand.ToInt32());
        }

        public override uint ToUInt32()
        {
            return (uint)value;
        }

        public static ConvertibleValue BitwiseOr(ConvertibleValue left, ConvertibleValue right)
        {
            return new Int32Value(left.ToInt32() | right.ToInt32());
        }

        /// <summary>
        /// Unlike the base, which returns itself, this returns a new UInt32Value with the same
        /// bits, so -1 becomes 4294967295.
        /// </summary>
        public override ConvertibleValue AsValue()
        {
            return new UInt32Value((uint)value);
        }

        public override byte ToByte()
        {
            return (byte)value;
        }

        /// <summary>
        /// Encodes the ordering as one of three fixed results: 16 when equal, 64 when left is
        /// smaller and 4 when left is larger.
        /// </summary>
        public static ConvertibleValue Compare(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                if (a == b)
                {
                    result = 16;
                }
                else
                {
                    // Signedness changes the answer: with the bits of -1 and 1, the unsigned path
                    // sees 4294967295 > 1 and gives 4, while the signed path gives 64.
                    result = a <= b ? 64 : 4;
                }
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                if (a == b)
                {
                    result = 16;
                }
                else
                {
                    result = a <= b ? 64 : 4;
                }
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// The unsigned path shifts in zeros and the signed path copies the sign bit: for -8
        /// shifted by 1, signed gives -4 and unsigned gives 2147483644.
        /// </summary>
        public static ConvertibleValue ShiftRight(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint unsignedOperand = left.ToUInt32();
                // The count is read as a signed int on both paths and masked to five bits, as in
                // ShiftLeft.
                int unsignedCount = right.ToInt32();
                return new Int32Value(unchecked((int)(unsignedOperand >> (unsignedCount & 31))));
            }
            int operand = left.ToInt32();
            int count = right.ToInt32();
            return new Int32Value(operand >> (count & 31));
        }

        /// <summary>
        /// Subtraction with the same policy as Add; unsigned 0 - 1 throws when checked and yields
        /// the bits of -1 otherwise.
        /// </summary>
        public static ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                result = unchecked((int)(checkOverflow ? checked(a - b) : unchecked(a - b)));
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = checkOverflow ? checked(a - b) : unchecked(a - b);
            }
            return new Int32Value(result);
        }

        public override long ToInt64()
        {
            return value;
        }

        public override IntPtr ToNativeInt()
        {
            return new IntPtr(value);
        }

        /// <summary>
        /// Convert.ToInt32 rounds fractional input and throws OverflowException when the value does
        /// not fit in an int.
        /// </summary>
        public override void SetValue(object value)
        {
            this.value = Convert.ToInt32(value);
        }

        /// <summary>
        /// Any nonzero value is true, including negative ones.
        /// </summary>
        public override bool ToBoolean()
        {
            return value != 0;
        }
    }

    private sealed partial class Int64Value : AccessorBase
    {
        /// <summary>
        /// 64-bit counterpart of Int32Value, whose operators take their operands through ToInt64 or
        /// ToUInt64.
        /// </summary>
        private long integerValue;

        public override float ToSingle()
        {
            return integerValue;
        }

        public override void SetValue(object value)
        {
            integerValue = Convert.ToInt64(value);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }

        public override ushort ToUInt16()
        {
            return (ushort)integerValue;
        }

        public static ConvertibleValue Negate(ConvertibleValue operand)
        {
            return new Int64Value(-operand.ToInt64());
        }

        /// <summary>
        /// In a 32-bit process the value is first cut to its low 32 bits, because the long overload
        /// of IntPtr throws OverflowException there for values outside the int range.
        /// </summary>
        public override IntPtr ToNativeInt()
        {
            if (IntPtr.Size == 4)
            {
                return new IntPtr((int)integerValue);
            }
            return new IntPtr(integerValue);
        }

        /// <summary>
        /// Same scheme as the 32-bit Remainder, but on 64 bits, with the unsigned result
        /// reinterpreted into a long.
        /// </summary>
        public static ConvertibleValue Remainder(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong dividend = left.ToUInt64();
                ulong divisor = right.ToUInt64();
                return new Int64Value(unchecked((long)(dividend % divisor)));
            }
            long signedDividend = left.ToInt64();
            long signedDivisor = right.ToInt64();
            return new Int64Value(signedDividend % signedDivisor);
        }

        public static ConvertibleValue BitwiseOr(ConvertibleValue left, ConvertibleValue right)
        {
            return new Int64Value(left.ToInt64() | right.ToInt64());
        }
    }
}
