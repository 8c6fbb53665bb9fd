/*
 * Two nested classes hold 32-bit and 64-bit integers as evaluation-stack values and compute
 * IL-style integer operations on them. Each static operation reads its operands through the
 * StackValue conversion methods (ToInt32/ToUInt32 or ToInt64/ToUInt64), computes in C#, and wraps
 * the result in a new Int32Number or ArithmeticFactory instead of changing an operand. The
 * isUnsigned flag reads the same bits as unsigned, and checkOverflow switches to checked
 * arithmetic, which throws OverflowException. The instance overrides convert the stored payload to
 * other primitive types, mostly with truncating casts, while ArithmeticFactory.CastTo is the
 * range-checked conversion path.
 */
using System;

public partial class ILEmitter
{
    private sealed partial class Int32Number : ILEmitter.ConvertibleBase
    {
        /// <summary>
        /// The result is always a 32-bit Int32Number, because the operand is read through ToInt32
        /// whatever its own type.
        /// </summary>
        public static ILEmitter.StackValue BitwiseNot(ILEmitter.StackValue value)
        {
            return new ILEmitter.Int32Number(~value.ToInt32());
        }
        public static ILEmitter.StackValue BitwiseOr(ILEmitter.StackValue left, ILEmitter.StackValue right)
        {
            return new ILEmitter.Int32Number(left.ToInt32() | right.ToInt32());
        }
        public static ILEmitter.StackValue Xor(ILEmitter.StackValue left, ILEmitter.StackValue right)
        {
            return new ILEmitter.Int32Number(left.ToInt32() ^ right.ToInt32());
        }
        /// <summary>
        /// Signed remainder takes the sign of the dividend, so -7 % 2 gives -1. Unsigned reads -7
        /// as 4294967289, so the result is 1. A zero divisor throws DivideByZeroException on either
        /// path.
        /// </summary>
        public static ILEmitter.StackValue Remainder(ILEmitter.StackValue left, ILEmitter.StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                return new ILEmitter.Int32Number((int)(left.ToUInt32() % right.ToUInt32()));
            }
            return new ILEmitter.Int32Number(left.ToInt32() % right.ToInt32());
        }
        public static ILEmitter.StackValue BitwiseAnd(ILEmitter.StackValue left, ILEmitter.StackValue right)
        {
            return new ILEmitter.Int32Number(left.ToInt32() & right.ToInt32());
        }
        /// <summary>
        /// Signed division truncates toward zero, so -7 / 2 gives -3. Unsigned division of the same
        /// bits is 4294967289 / 2 = 2147483644, which is stored back as an int.
        /// </summary>
        public static ILEmitter.StackValue Divide(ILEmitter.StackValue left, ILEmitter.StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                return new ILEmitter.Int32Number((int)(left.ToUInt32() / right.ToUInt32()));
            }
            return new ILEmitter.Int32Number(left.ToInt32() / right.ToInt32());
        }
        /// <summary>
        /// Returns 16 when the operands are equal, 1 when left is less and 2 when left is greater.
        /// For -1 against 1, the signed path gives 1, but the unsigned path gives 2 because -1
        /// reads as 4294967295.
        /// </summary>
        public static ILEmitter.StackValue Compute(ILEmitter.StackValue left, ILEmitter.StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                if (leftValue == rightValue)
                {
                    return new ILEmitter.Int32Number(16);
                }
                return new ILEmitter.Int32Number(leftValue < rightValue ? 1 : 2);
            }
            int leftSigned = left.ToInt32();
            int rightSigned = right.ToInt32();
            if (leftSigned == rightSigned)
            {
                return new ILEmitter.Int32Number(16);
            }
            return new ILEmitter.Int32Number(leftSigned < rightSigned ? 1 : 2);
        }
        /// <summary>
        /// With checkOverflow, unsigned 65536 * 65536 throws. Without it, the product wraps to 0.
        /// The unsigned product is cast back to int so it keeps its bits, for example 4294967295 is
        /// stored as -1.
        /// </summary>
        public static ILEmitter.StackValue Multiply(ILEmitter.StackValue left, ILEmitter.StackValue right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                uint product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
                return new ILEmitter.Int32Number((int)product);
            }
            int leftSigned = left.ToInt32();
            int rightSigned = right.ToInt32();
            return new ILEmitter.Int32Number(checkOverflow ? checked(leftSigned * rightSigned) : leftSigned * rightSigned);
        }
        /// <summary>
        /// Unsigned checked 1 - 2 throws even though the signed result -1 is valid. Unchecked, it
        /// gives 4294967295, which is stored as -1.
        /// </summary>
        public static ILEmitter.StackValue Subtract(ILEmitter.StackValue left, ILEmitter.StackValue right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                uint difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
                return new ILEmitter.Int32Number((int)difference);
            }
            int leftSigned = left.ToInt32();
            int rightSigned = right.ToInt32();
            return new ILEmitter.Int32Number(checkOverflow ? checked(leftSigned - rightSigned) : leftSigned - rightSigned);
        }
        /// <summary>
        /// Signed checked int.MaxValue + 1 throws. Unsigned checked 2147483647 + 1 fits as
        /// 2147483648 and is stored as int.MinValue.
        /// </summary>
        public static ILEmitter.StackValue Add(ILEmitter.StackValue left, ILEmitter.StackValue right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                uint sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                return new ILEmitter.Int32Number((int)sum);
            }
            int leftSigned = left.ToInt32();
            int rightSigned = right.ToInt32();
            return new ILEmitter.Int32Number(checkOverflow ? checked(leftSigned + rightSigned) : leftSigned + rightSigned);
        }
        /// <summary>
        /// Only the low five bits of the shift count are used, so a count of 33 shifts by 1 and -1
        /// shifts by 31.
        /// </summary>
        public static ILEmitter.StackValue ShiftLeft(ILEmitter.StackValue value, ILEmitter.StackValue shift)
        {
            return new ILEmitter.Int32Number(value.ToInt32() << (shift.ToInt32() & 31));
        }
        /// <summary>
        /// The unsigned path is a logical shift: -8 &gt;&gt; 1 gives 2147483644. The signed path is
        /// arithmetic and gives -4.
        /// </summary>
        public static ILEmitter.StackValue ShiftRight(ILEmitter.StackValue value, ILEmitter.StackValue shift, bool isUnsigned)
        {
            if (isUnsigned)
            {
                return new ILEmitter.Int32Number((int)(value.ToUInt32() >> (shift.ToInt32() & 31)));
            }
            return new ILEmitter.Int32Number(value.ToInt32() >> (shift.ToInt32() & 31));
        }
        /// <summary>
        /// This and the other narrowing conversions truncate without checks, so 300 becomes 44 as
        /// an sbyte or byte.
        /// </summary>
        public override sbyte ToSByte()
        {
            return (sbyte)this.intValue;
        }
        public override byte ToByte()
        {
            return (byte)this.intValue;
        }
        public override short ToInt16()
        {
            return (short)this.intValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)this.intValue;
        }
        public override uint ToUInt32()
        {
            return (uint)this.intValue;
        }
        public override ulong ToUInt64()
        {
            // The value is zero-extended through uint, so -1 becomes 4294967295 rather than
            // ulong.MaxValue; ToInt64 sign-extends instead.
            return (uint)this.intValue;
        }
        public override long ToInt64()
        {
            return (long)this.intValue;
        }
        public override double ToDouble()
        {
            return (double)this.intValue;
        }
        public override char ToChar()
        {
            return (char)this.intValue;
        }
        public override float ToSingle()
        {
            return (float)this.intValue;
        }
        public override int ToInt32()
        {
            return this.intValue;
        }
        /// <summary>
        /// On a 64-bit process the int is sign-extended into the pointer value.
        /// </summary>
        public override IntPtr ToIntPtr()
        {
            return new IntPtr(this.intValue);
        }
        public override object GetValue()
        {
            return this.intValue;
        }
        /// <summary>
        /// Returns a separate Int32Number holding the same value.
        /// </summary>
        public override ILEmitter.StackValue Dereference()
        {
            return new ILEmitter.Int32Number(this.intValue);
        }
        /// <summary>
        /// Reinterprets the bits as unsigned, so -1 becomes a UInt32Value of 4294967295.
        /// </summary>
        public override ILEmitter.StackValue Unwrap()
        {
            return new ILEmitter.UInt32Value((uint)this.intValue);
        }
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }
        /// <summary>
        /// Any nonzero value, negative ones included, is true.
        /// </summary>
        public override bool ToBoolean()
        {
            return this.intValue != 0;
        }
    }
    private sealed partial class ArithmeticFactory : ILEmitter.ConvertibleBase
    {
        /// <summary>
        /// Holds the 64-bit value that every override reads. It is replaced only through SetValue.
        /// </summary>
        private long longPayload;
        /// <summary>
        /// Only the low six bits of the shift count are used. The unsigned path reads ToUInt64, so
        /// an Int32Number of -1 is zero-extended to 4294967295 first, while the signed path
        /// sign-extends it to -1.
        /// </summary>
        public static ILEmitter.StackValue ShiftRightLong(ILEmitter.StackValue value, ILEmitter.StackValue shift, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong unsignedValue = value.ToUInt64();
                return new ILEmitter.ArithmeticFactory((long)(unsignedValue >> (shift.ToInt32() & 63)));
            }
            return new ILEmitter.ArithmeticFactory(value.ToInt64() >> (shift.ToInt32() & 63));
        }
        /// <summary>
        /// Unsigned checked ulong.MaxValue + 1 throws. The unsigned sum is stored back into a long
        /// with the same bits.
        /// </summary>
        public static ILEmitter.StackValue AddLong(ILEmitter.StackValue left, ILEmitter.StackValue right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                ulong sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                return new ILEmitter.ArithmeticFactory((long)sum);
            }
            long leftSigned = left.ToInt64();
            long rightSigned = right.ToInt64();
            return new ILEmitter.ArithmeticFactory(checkOverflow ? checked(leftSigned + rightSigned) : leftSigned + rightSigned);
        }
        /// <summary>
        /// Operands are read through ToInt64, so an Int32Number of -1 is sign-extended before it is
        /// inverted, giving 0.
        /// </summary>
        public static ILEmitter.StackValue BitwiseNotLong(ILEmitter.StackValue value)
        {
            return new ILEmitter.ArithmeticFactory(~value.ToInt64());
        }
        public static ILEmitter.StackValue BitwiseOrLong(ILEmitter.StackValue left, ILEmitter.StackValue right)
        {
            return new ILEmitter.ArithmeticFactory(left.ToInt64() | right.ToInt64());
        }
        public override object GetValue()
        {
            return this.longPayload;
        }
        /// <summary>
        /// Keeps only the low 32 bits, so 4294967296 becomes 0.
        /// </summary>
        public override uint ToUInt32()
        {
            return (uint)this.longPayload;
        }
        public override int ToInt32()
        {
            return (int)this.longPayload;
        }
        public override char ToChar()
        {
            return (char)this.longPayload;
        }
        /// <summary>
        /// treatAsUnsigned first reads the payload as a ulong, and the checked casts then throw
        /// OverflowException when the value does not fit the target. A payload of -1 converts to
        /// Int32 as -1, but as unsigned it is 18446744073709551615 and throws.
        /// </summary>
        public override object CastTo(Type targetType, bool treatAsUnsigned)
        {
            if (targetType == typeof(IntPtr))
            {
                // On the unsigned path a negative payload overflows the checked cast back to long,
                // so -1 throws here.
                long pointerValue = treatAsUnsigned ? checked((long)(ulong)this.longPayload) : this.longPayload;
                return new IntPtr(pointerValue);
            }
            if (targetType == typeof(UIntPtr))
            {
                // On the signed path a negative payload throws, while the unsigned path keeps its
                // bits.
                ulong pointerValue = treatAsUnsigned ? (ulong)this.longPayload : checked((ulong)this.longPayload);
                return new UIntPtr(pointerValue);
            }
            switch (Type.GetTypeCode(targetType))
            {
                case TypeCode.SByte:
                    return treatAsUnsigned ? checked((sbyte)(ulong)this.longPayload) : checked((sbyte)this.longPayload);
                case TypeCode.Byte:
                    return treatAsUnsigned ? checked((byte)(ulong)this.longPayload) : checked((byte)this.longPayload);
                case TypeCode.Int16:
                    return treatAsUnsigned ? checked((short)(ulong)this.longPayload) : checked((short)this.longPayload);
                case TypeCode.UInt16:
                    return treatAsUnsigned ? checked((ushort)(uint)this.longPayload) : checked((ushort)this.longPayload);
                case TypeCode.Int32:
                    return treatAsUnsigned ? checked((int)(ulong)this.longPayload) : checked((int)this.longPayload);
                case TypeCode.UInt32:
                    return treatAsUnsigned ? checked((uint)(ulong)this.longPayload) : checked((uint)this.longPayload);
                case TypeCode.Int64:
                    return treatAsUnsigned ? checked((long)(ulong)this.longPayload) : this.longPayload;
                case TypeCode.UInt64:
                    return treatAsUnsigned ? (ulong)this.longPayload : checked((ulong)this.longPayload);
                case TypeCode.Double:
                    // On the unsigned path -1 becomes about 1.8446744073709552E19. The signed path
                    // gives -1.0.
                    return treatAsUnsigned ? (double)(ulong)this.longPayload : (double)this.longPayload;
                case TypeCode.Single:
                    return treatAsUnsigned ? (float)(ulong)this.longPayload : (float)this.longPayload;
                default:
                    // Char, Boolean and other type codes are not handled and throw here.
                    throw new ArgumentException();
            }
        }
        /// <summary>
        /// In a 32-bit process the payload is cut to its low 32 bits, rather than passed whole to
        /// the long constructor, which would throw for values outside the int range.
        /// </summary>
        public override IntPtr ToIntPtr()
        {
            if (IntPtr.Size == 4)
            {
                return new IntPtr((int)this.longPayload);
            }
            return new IntPtr(this.longPayload);
        }
        /// <summary>
        /// Convert.ToInt64 rounds fractional values to the nearest even integer, so 2.5 stores 2.
        /// Values out of the long range throw OverflowException.
        /// </summary>
        public override void SetValue(object value)
        {
            this.longPayload = Convert.ToInt64(value);
        }
        /// <summary>
        /// Reinterprets the bits, so -1 gives ulong.MaxValue, unlike Int32Number, which
        /// zero-extends only 32 bits.
        /// </summary>
        public override ulong ToUInt64()
        {
            return (ulong)this.longPayload;
        }
        /// <summary>
        /// Integers above 2^53 in magnitude may lose their low digits in the double.
        /// </summary>
        public override double ToDouble()
        {
            return (double)this.longPayload;
        }
        /// <summary>
        /// Keeps only the low eight bits, so 384 becomes -128.
        /// </summary>
        public override sbyte ToSByte()
        {
            return (sbyte)this.longPayload;
        }
    }
}
