public partial class ValueAccessors
{
    private sealed partial class Int32Value : ValueAccessors.ValueAccessor
    {
        /// <summary>
        /// Subtracts two boxed values as 32-bit integers; isUnsigned picks whether the operands are
        /// read as uint or int, and checkOverflow picks whether out-of-range results throw
        /// OverflowException or wrap. The result is always stored in a new Int32Value.
        /// </summary>
        public static ValueAccessors.ValueBox ComputeDifference(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool checkOverflow, bool isUnsigned)
        {
            int difference;
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                // In the unsigned path the checked block covers only the subtraction, so 1 - 2
                // throws when checking is on. With checking off it wraps to 0xFFFFFFFF, which the
                // cast to int stores as -1 under default unchecked arithmetic.
                difference = (int)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
            }
            else
            {
                int leftValue = left.ToInt32();
                int rightValue = right.ToInt32();
                // With checking on, int.MinValue - 1 throws; without it, the result wraps to
                // int.MaxValue.
                difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
            }

            return new ValueAccessors.Int32Value(difference);
        }

        public override System.TypeCode GetTypeCode()
        {
            return System.TypeCode.Int32;
        }

        public override long ToInt64()
        {
            return (long)this.intValue;
        }

        public override char ToChar()
        {
            return (char)this.intValue;
        }

        public static ValueAccessors.ValueBox ComputeSum(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                // The unsigned sum is cast back to int, so 0x80000000 + 0 is stored as
                // int.MinValue; only the add itself is checked.
                result = (int)(checkOverflow ? checked(a + b) : a + b);
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = checkOverflow ? checked(a + b) : a + b;
            }
            return new ValueAccessors.Int32Value(result);
        }

        /// <summary>
        /// Division by zero throws DivideByZeroException on either path, because no zero check is
        /// made.
        /// </summary>
        public static ValueAccessors.ValueBox ComputeRemainder(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint x = left.ToUInt32();
                uint y = right.ToUInt32();
                // Reading the operands as uint changes the answer for negative bit patterns: left
                // -7 (0xFFFFFFF9) with right 2 gives 4294967289 % 2 = 1 here.
                uint p = x % y;
                return new ValueAccessors.Int32Value((int)p);
            }
            int a = left.ToInt32();
            int b = right.ToInt32();
            // The signed remainder takes the sign of the dividend, so -7 % 2 gives -1.
            return new ValueAccessors.Int32Value(a % b);
        }

        /// <summary>
        /// Bitwise AND gives the same bits whether the operands are read as signed or unsigned, so
        /// AND, OR and XOR take no isUnsigned flag.
        /// </summary>
        public static ValueAccessors.ValueBox ComputeAnd(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right)
        {
            return new ValueAccessors.Int32Value(left.ToInt32() & right.ToInt32());
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt32 rounds fractional numbers to the nearest even integer, for example
            // 2.5 becomes 2. It throws OverflowException for values outside the int range.
            this.intValue = System.Convert.ToInt32(value);
        }

        public override short ToInt16()
        {
            // The cast keeps only the low 16 bits, for example 70000 becomes 4464 (70000 - 65536).
            int cur = this.intValue;
            return (short)cur;
        }

        public static ValueAccessors.ValueBox ComputeProduct(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool checkOverflow, bool isUnsigned)
        {
            int product;
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                // With checking on, 0x10000 * 0x10000 throws. Without it, that product wraps to 0.
                product = (int)(checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue);
            }
            else
            {
                int leftValue = left.ToInt32();
                int rightValue = right.ToInt32();
                product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
            }
            return new ValueAccessors.Int32Value(product);
        }

        public static ValueAccessors.ValueBox ComputeOr(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right)
        {
            return new ValueAccessors.Int32Value(left.ToInt32() | right.ToInt32());
        }

        public override int ToInt32()
        {
            return this.intValue;
        }

        public static ValueAccessors.ValueBox ComputeNegation(ValueAccessors.ValueBox operand)
        {
            ValueAccessors.ValueBox n = operand;
            // No checked block surrounds the negation, so under default unchecked arithmetic,
            // negating int.MinValue gives int.MinValue again.
            int outVal = -n.ToInt32();
            return new ValueAccessors.Int32Value(outVal);
        }

        /// <summary>
        /// Returns a separate instance holding the same value, so calling SetValue on the returned
        /// box leaves this one unchanged.
        /// </summary>
        public override ValueAccessors.ValueBox Dereference()
        {
            int cur = this.intValue;
            return new ValueAccessors.Int32Value(cur);
        }

        public override ushort ToUInt16()
        {
            return (ushort)this.intValue;
        }

        public override float ToSingle()
        {
            // Integers above 2^24 may not be exact as float, for example 16777217 becomes
            // 16777216f.
            return (float)this.intValue;
        }

        /// <summary>
        /// Encodes the ordering as an Int32Value: 8 when equal, 2 when left is less, 64 when left
        /// is greater. The &lt;= test is reached only after equality fails, so in that branch it
        /// acts as a strict less-than.
        /// </summary>
        public static ValueAccessors.ValueBox ComputeComparison(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool isUnsigned)
        {
            int s;
            if (isUnsigned)
            {
                uint v = left.ToUInt32();
                uint x = right.ToUInt32();
                // The unsigned reading reverses some orderings: -1 against 1 gives 2 in the signed
                // path, but 64 here, because 0xFFFFFFFF is greater than 1.
                s = (v == x) ? 8 : (v <= x ? 2 : 64);
            }
            else
            {
                int t = left.ToInt32();
                int u = right.ToInt32();
                s = (t == u) ? 8 : (t <= u ? 2 : 64);
            }
            return new ValueAccessors.Int32Value(s);
        }

        public static ValueAccessors.ValueBox ComputeExclusiveOr(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right)
        {
            return new ValueAccessors.Int32Value(left.ToInt32() ^ right.ToInt32());
        }

        public static ValueAccessors.ValueBox ComputeQuotient(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool isUnsigned)
        {
            int outVal;
            if (isUnsigned)
            {
                uint x = left.ToUInt32();
                uint y = right.ToUInt32();
                // Both paths truncate toward zero, and a zero divisor throws
                // DivideByZeroException. As signed, -7 / 2 gives -3; as unsigned, 0xFFFFFFF9 / 2
                // gives 0x7FFFFFFC, which is stored as 2147483644.
                outVal = (int)(x / y);
            }
            else
            {
                outVal = left.ToInt32() / right.ToInt32();
            }
            return new ValueAccessors.Int32Value(outVal);
        }

        public override sbyte ToSByte()
        {
            return (sbyte)this.intValue;
        }

        public override ValueAccessors.ValueBox ToUnsigned()
        {
            // Reinterprets the same 32 bits as uint, so -1 becomes 4294967295.
            return new ValueAccessors.UInt32Constant((uint)this.intValue);
        }

        /// <summary>
        /// Performs only a right shift. The count is masked to its low 5 bits, so a count of 33
        /// shifts by 1 and a count of 32 leaves the value unchanged.
        /// </summary>
        public static ValueAccessors.ValueBox ComputeShift(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                int b = right.ToInt32();
                int shifted = b & 0x1F;
                // The unsigned shift fills with zeros: 0xFFFFFFF8 >> 1 gives 0x7FFFFFFC.
                uint shiftedVal = a >> (int)(shifted);
                return new ValueAccessors.Int32Value((int)shiftedVal);
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                int shifted = b & 0x1F;
                // The signed shift copies the sign bit into the vacated bits: -8 >> 1 gives -4.
                int result = a >> shifted;
                return new ValueAccessors.Int32Value(result);
            }
        }

        public override byte ToByte()
        {
            return (byte)this.intValue;
        }

        public override uint ToUInt32()
        {
            return (uint)this.intValue;
        }

        public override bool ToBoolean()
        {
            // The unsigned comparison makes any nonzero value, negative ones included, true; only
            // 0 gives false.
            return (uint)this.intValue > (uint)0;
        }

        public override object GetValue()
        {
            return (int)this.intValue;
        }

        public override System.IntPtr ToIntPtr()
        {
            // On 64-bit processes the value is sign-extended, so -1 becomes an all-ones
            // pointer-sized value.
            return new System.IntPtr(this.intValue);
        }

        public static ValueAccessors.ValueBox ComputeComplement(ValueAccessors.ValueBox operand)
        {
            ValueAccessors.ValueBox n = operand;
            int inVal = n.ToInt32();
            return new ValueAccessors.Int32Value(~inVal);
        }

        public override ulong ToUInt64()
        {
            // The value goes through uint first, so it is zero-extended: -1 gives 4294967295, not
            // ulong.MaxValue. Int64Value.ToUInt64 behaves differently because it reinterprets all
            // 64 bits.
            return (ulong)(uint)this.intValue;
        }

        public Int32Value(int value)
        {
            this.intValue = value;
        }
    }

    private sealed partial class Int64Value : ValueAccessors.ValueAccessor
    {
        /// <summary>
        /// Holds the 64-bit value that every conversion and Dereference in this class read.
        /// </summary>
        private long longValue;

        public override ValueAccessors.ValueBox Dereference()
        {
            return new ValueAccessors.Int64Value(this.longValue);
        }

        public static ValueAccessors.ValueBox LongExclusiveOr(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new ValueAccessors.Int64Value(a ^ b);
        }

        /// <summary>
        /// Works like the 32-bit sum, but on 64-bit operands read through ToInt64 or ToUInt64. The
        /// result is always stored in a new Int64Value.
        /// </summary>
        public static ValueAccessors.ValueBox LongSum(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong ul1 = left.ToUInt64();
                ulong ul2 = right.ToUInt64();
                ulong sum = checkOverflow ? checked(ul1 + ul2) : (ul1 + ul2);
                // An unsigned sum above long.MaxValue is stored as a negative long with the same
                // bits.
                result = (long)sum;
            }
            else
            {
                long l1 = left.ToInt64();
                long l2 = right.ToInt64();
                long res = checkOverflow ? checked(l1 + l2) : l1 + l2;
                result = res;
            }

            return new ValueAccessors.Int64Value(result);
        }

        public override byte ToByte()
        {
            return (byte)this.longValue;
        }

        public static ValueAccessors.ValueBox LongAnd(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new ValueAccessors.Int64Value(a & b);
        }

        public override uint ToUInt32()
        {
            return (uint)this.longValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)this.longValue;
        }

        public override short ToInt16()
        {
            return (short)this.longValue;
        }

        public override ValueAccessors.ValueBox ToUnsigned()
        {
            // Keeps all 64 bits, so -1 becomes ulong.MaxValue.
            return new ValueAccessors.UInt64Constant((ulong)this.longValue);
        }

        public override System.UIntPtr ToNUInt()
        {
            // When UIntPtr is 4 bytes, the value is first cut to its low 32 bits as a uint,
            // because the UIntPtr(ulong) constructor throws OverflowException on 32-bit platforms
            // for values above uint.MaxValue. For example, -1 gives 0xFFFFFFFF there, and
            // 0xFFFFFFFFFFFFFFFF on 64-bit.
            long val = (System.UIntPtr.Size != 4) ? this.longValue : (uint)this.longValue;
            return new System.UIntPtr((ulong)val);
        }

        public override unsafe void* ToPointer()
        {
            // Goes through ToIntPtr, so on 32-bit processes the pointer has the same truncation
            // and sign extension.
            System.IntPtr val = ToIntPtr();
            return val.ToPointer();
        }

        public static ValueAccessors.ValueBox LongDifference(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool checkOverflow, bool isUnsigned)
        {
            ulong ul1, ul2;
            long result;
            if (isUnsigned)
            {
                ul1 = left.ToUInt64();
                ul2 = right.ToUInt64();
                // With checking on, an unsigned 1 - 2 throws. Without it, the result wraps to
                // ulong.MaxValue and is stored as -1.
                ulong diff = checkOverflow ? checked(ul1 - ul2) : (ul1 - ul2);
                result = (long)diff;
            }
            else
            {
                long l1 = left.ToInt64();
                long l2 = right.ToInt64();
                result = checkOverflow ? checked(l1 - l2) : l1 - l2;
            }

            return new ValueAccessors.Int64Value(result);
        }

        /// <summary>
        /// The count is masked to its low 6 bits, so a count of 64 leaves the value unchanged and
        /// 65 shifts by 1. The unsigned path fills with zeros, the signed path with the sign bit.
        /// </summary>
        public static ValueAccessors.ValueBox LongShiftRight(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                int b = right.ToInt32();
                int shift = b & 0x3F;
                return new ValueAccessors.Int64Value((long)(a >> shift));
            }
            long value = left.ToInt64();
            int count = right.ToInt32();
            return new ValueAccessors.Int64Value(value >> (count & 0x3F));
        }

        public override bool ToBoolean()
        {
            // Compares as unsigned, so every nonzero value, negative ones included, gives true.
            return (ulong)this.longValue > 0;
        }

        public override System.TypeCode GetTypeCode()
        {
            return System.TypeCode.Int64;
        }

        /// <summary>
        /// A left shift produces the same bits for signed and unsigned operands, so no isUnsigned
        /// flag is taken; bits shifted past bit 63 are lost.
        /// </summary>
        public static ValueAccessors.ValueBox LongShiftLeft(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right)
        {
            long a = left.ToInt64();
            int b = right.ToInt32();
            int shift = b & 0x3F;
            return new ValueAccessors.Int64Value(a << shift);
        }

        public static ValueAccessors.ValueBox LongProduct(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool checkOverflow, bool isUnsigned)
        {
            long product;
            if (isUnsigned)
            {
                ulong ul1 = left.ToUInt64();
                ulong ul2 = right.ToUInt64();
                // With checking on, 2^32 * 2^32 throws; without it, that product wraps to 0.
                ulong mul = checkOverflow ? checked(ul1 * ul2) : (ul1 * ul2);
                product = (long)mul;
            }
            else
            {
                long l1 = left.ToInt64();
                long l2 = right.ToInt64();
                long mul = checkOverflow ? checked(l1 * l2) : (l1 * l2);
                product = mul;
            }

            return new ValueAccessors.Int64Value(product);
        }

        public override object GetValue()
        {
            return this.longValue;
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException on either path. A signed remainder takes the
        /// sign of the dividend.
        /// </summary>
        public static ValueAccessors.ValueBox LongRemainder(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong u1 = left.ToUInt64();
                ulong u2 = right.ToUInt64();
                ulong mod = u1 % u2;
                return new ValueAccessors.Int64Value((long)mod);
            }
            else
            {
                long l1 = left.ToInt64();
                long l2 = right.ToInt64();
                return new ValueAccessors.Int64Value(l1 % l2);
            }
        }

        public override System.IntPtr ToIntPtr()
        {
            // On processes where pointers are not 8 bytes, only the low 32 bits are kept and then
            // sign-extended, because IntPtr(long) throws there for values outside the int range.
            // For example, 0x1_0000_0005 gives 5.
            long val = ((System.UIntPtr.Size != 8) ? (int)this.longValue : this.longValue);
            return new System.IntPtr(val);
        }

        public override sbyte ToSByte()
        {
            return (sbyte)this.longValue;
        }

        public override char ToChar()
        {
            return (char)this.longValue;
        }

        public override double ToDouble()
        {
            // Values beyond 2^53 in magnitude may round to the nearest representable double.
            return (double)this.longValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)this.longValue;
        }

        public override int ToInt32()
        {
            // Keeps only the low 32 bits: 0x1_0000_0005 gives 5, and 0xFFFFFFFF gives -1.
            return (int)this.longValue;
        }

        /// <summary>
        /// Uses the same 8 / 2 / 64 codes as the 32-bit comparison, but the result is an Int32Value
        /// even though the operands are 64-bit.
        /// </summary>
        public static ValueAccessors.ValueBox LongComparison(ValueAccessors.ValueBox left, ValueAccessors.ValueBox right, bool isUnsigned)
        {
            int res;
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                res = (a == b) ? 8 : (a <= b ? 2 : 64);
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                res = (a == b) ? 8 : (a <= b ? 2 : 64);
            }
            return new ValueAccessors.Int32Value(res);
        }

        public override long ToInt64()
        {
            return this.longValue;
        }
    }
}
