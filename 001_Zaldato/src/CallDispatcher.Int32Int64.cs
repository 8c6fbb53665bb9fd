/*
 * Implements the 32-bit and 64-bit integer value kinds of an evaluator. Each kind wraps one
 * primitive field and exposes it through As* conversion overrides. The static arithmetic, bitwise,
 * shift and compare helpers read both ValueNode operands through those overrides, so their
 * behaviour depends on each operand's own conversion. isUnsigned selects whether the operands are
 * read as uint/ulong; checkOverflow selects checked arithmetic, which throws OverflowException.
 * Every helper returns a new node and leaves its operands unchanged.
 */
using System;

public partial class CallDispatcher
{
   
    private sealed partial class Int32Value : AccessorBase
    {
        /// <summary>
        /// Carries the same 32 bits as an unsigned value, so a stored -1 becomes a UInt32Value
        /// holding 4294967295.
        /// </summary>
        public override ValueNode Box() {
            return new UInt32Value((uint) this.intValue);
        }

        public override float AsSingle() {
            return (float) this.intValue;
        }

        /// <summary>
        /// Convert.ToInt32 accepts any IConvertible: a double is rounded to the nearest integer
        /// with ties to even (2.5 gives 2), null gives 0, and out-of-range input throws
        /// OverflowException.
        /// </summary>
        public override void SetValue(object value) {
            this.intValue = Convert.ToInt32(value);
        }

        /// <summary>
        /// Returns a separate instance, so a later SetValue on the copy leaves this node unchanged.
        /// </summary>
        public override ValueNode Unwrap() {
            return new Int32Value(this.intValue);
        }

        /// <summary>
        /// Each operand is read through its own AsInt32; for an Int64Value operand that keeps only
        /// the low 32 bits.
        /// </summary>
        public static ValueNode And(ValueNode left, ValueNode right) {
            int result = left.AsInt32() & right.AsInt32();
            return new Int32Value(result);
        }

        public override object GetValue() {
            int value = this.intValue;
            return value;
        }

        public override uint AsUInt32() {
            return (uint) this.intValue;
        }

        public override short AsInt16() {
            return (short) this.intValue;
        }

        public override byte AsByte() {
            return (byte) this.intValue;
        }

        public override sbyte AsSByte() {
            return (sbyte) this.intValue;
        }

        /// <summary>
        /// Zero-extends, so -1 gives 0xFFFFFFFF, whereas AsNativeInt sign-extends the same value to
        /// -1.
        /// </summary>
        public override UIntPtr AsNativeUInt() {
            return new UIntPtr((uint) this.intValue);
        }

        public static ValueNode Negate(ValueNode operand) {
            int result = -operand.AsInt32();
            return new Int32Value(result);
        }

        public override int AsInt32() {
            return this.intValue;
        }

        /// <summary>
        /// fromUnsigned makes the stored bits be read as a uint before conversion; checked casts
        /// throw OverflowException when the value does not fit the target. Example: a stored -1
        /// converts to Int64 as -1, or as 4294967295 when fromUnsigned.
        /// </summary>
        public override object ConvertTo(Type targetType, bool fromUnsigned) {
            if (targetType == typeof(IntPtr)) {
                // A 4-byte IntPtr holds only the int range, so an unsigned source above
                // int.MaxValue, which is any negative stored value, throws here.
                if (IntPtr.Size == 4) {
                    if (fromUnsigned)
                        return new IntPtr(checked((int) checked((uint) this.intValue)));
                    return new IntPtr(this.intValue);
                }
                // An 8-byte IntPtr zero-extends an unsigned source and sign-extends a signed one.
                if (fromUnsigned)
                    return new IntPtr((long) (uint) this.intValue);
                return new IntPtr((long) this.intValue);
            }
            // Unsigned sources keep their bits; a signed source throws for any negative value.
            if (targetType == typeof(UIntPtr)) {
                if (fromUnsigned)
                    return new UIntPtr((uint) this.intValue);
                return new UIntPtr(checked((uint) this.intValue));
            }
            switch (Type.GetTypeCode(targetType))
            {
                // The unsigned path reinterprets the bits before the checked narrowing, so a
                // stored -1 (4294967295) overflows there, while the signed path accepts -1.
                case TypeCode.SByte:
                    if (fromUnsigned)
                        return checked((sbyte) unchecked((uint) this.intValue));
                    return checked((sbyte) this.intValue);
                case TypeCode.Byte:
                    if (fromUnsigned)
                        return checked((byte) unchecked((uint) this.intValue));
                    return checked((byte) this.intValue);
                // The inner checked uint cast rejects negative values, and the outer cast rejects
                // anything above 32767.
                case TypeCode.Int16:
                    if (fromUnsigned)
                        return checked((short) checked((uint) this.intValue));
                    return checked((short) this.intValue);
                case TypeCode.UInt16:
                    if (fromUnsigned)
                        return checked((ushort) unchecked((uint) this.intValue));
                    return checked((ushort) this.intValue);
                // From an unsigned source, any negative stored value is a uint above int.MaxValue
                // and throws; the signed path returns the value as it is.
                case TypeCode.Int32:
                    if (fromUnsigned)
                        return checked((int) checked((uint) this.intValue));
                    return this.intValue;
                case TypeCode.UInt32:
                    if (fromUnsigned)
                        return (uint) this.intValue;
                    return checked((uint) this.intValue);
                case TypeCode.Int64:
                    if (fromUnsigned)
                        return (long) (uint) this.intValue;
                    return (long) this.intValue;
                // The signed path throws for negative values instead of sign-extending them.
                case TypeCode.UInt64:
                    if (fromUnsigned)
                        return (ulong) (uint) this.intValue;
                    return checked((ulong) this.intValue);
                // From an unsigned source, a stored -1 becomes 4294967295.0.
                case TypeCode.Double:
                    if (fromUnsigned)
                        return (double) (uint) this.intValue;
                    return (double) this.intValue;
                case TypeCode.Single:
                    if (fromUnsigned)
                        return (float) (uint) this.intValue;
                    return (float) this.intValue;
                default:
                    // Any target not handled above, including Boolean and Char, is rejected.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Zero-extends through uint, so -1 gives 4294967295 rather than ulong.MaxValue.
        /// </summary>
        public override ulong AsUInt64() {
            return (ulong) (uint) this.intValue;
        }

        public override Type AsType() {
            return typeof(int);
        }

        /// <summary>
        /// In the unsigned branch with checkOverflow, a product above uint.MaxValue throws, for
        /// example 65536 * 65536; in the signed branch, a product outside the int range throws.
        /// </summary>
        public static ValueNode Multiply(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned) {
            int result;
            if (isUnsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                uint product;
                if (checkOverflow)
                    product = checked (leftValue * rightValue);
                else
                    product = leftValue * rightValue;
                result = (int) product;
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                if (checkOverflow)
                    result = checked (leftValue * rightValue);
                else
                    result = leftValue * rightValue;
            }
            return new Int32Value(result);
        }

        public override double AsDouble() {
            return (double) this.intValue;
        }

        /// <summary>
        /// Unsigned division reads both operands as uint: -2 / 2 gives 2147483647, while the signed
        /// path gives -1. A zero divisor throws DivideByZeroException.
        /// </summary>
        public static ValueNode Divide(ValueNode left, ValueNode right, bool isUnsigned) {
            int result;
            if (isUnsigned)
                result = (int) (left.AsUInt32() / right.AsUInt32());
            else
                result = left.AsInt32() / right.AsInt32();
            return new Int32Value(result);
        }

        /// <summary>
        /// Keeps the low 16 bits, so 65601 becomes 'A'.
        /// </summary>
        public override char AsChar() {
            return (char) this.intValue;
        }

        /// <summary>
        /// Sign-extends, so -1 stays -1 in a native integer of either size.
        /// </summary>
        public override IntPtr AsNativeInt() {
            return new IntPtr((long) this.intValue);
        }

        /// <summary>
        /// C# uses only the low 5 bits of count, so a count of 33 shifts by 1. The unsigned path
        /// fills with zeros (-8 gives 2147483644); the signed path copies the sign bit (-8 gives
        /// -4).
        /// </summary>
        public static ValueNode ShiftRight(ValueNode left, ValueNode right, bool isUnsigned) {
            int count = right.AsInt32();
            if (isUnsigned)
                return new Int32Value((int) (left.AsUInt32() >> count));
            return new Int32Value(left.AsInt32() >> count);
        }

        public static ValueNode Or(ValueNode left, ValueNode right) {
            int result = left.AsInt32() | right.AsInt32();
            return new Int32Value(result);
        }

        /// <summary>
        /// Any nonzero value, including a negative one, is true.
        /// </summary>
        public override bool AsBoolean() {
            return this.intValue != 0;
        }

        /// <summary>
        /// With checkOverflow, the unsigned path throws whenever the right operand is larger than
        /// the left, for example 1 - 2; the signed path throws for int.MinValue - 1.
        /// </summary>
        public static ValueNode Subtract(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned) {
            int result;
            if (isUnsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                uint difference;
                if (checkOverflow)
                    difference = checked (leftValue - rightValue);
                else
                    difference = leftValue - rightValue;
                result = (int) difference;
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                if (checkOverflow)
                    result = checked (leftValue - rightValue);
                else
                    result = leftValue - rightValue;
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// The operands are read as uint when unsigned, so -1 % 10 gives 4294967295 % 10 = 5; the
        /// signed path gives -1, because the sign follows the dividend.
        /// </summary>
        public static ValueNode Remainder(ValueNode left, ValueNode right, bool isUnsigned) {
            if (isUnsigned)
            {
                uint remainder = left.AsUInt32() % right.AsUInt32();
                return new Int32Value((int) remainder);
            }
            return new Int32Value(left.AsInt32() % right.AsInt32());
        }

        /// <summary>
        /// Flips every bit: ~0 is -1 and ~5 is -6.
        /// </summary>
        public static ValueNode BitwiseNot(ValueNode operand) {
            int result = ~operand.AsInt32();
            return new Int32Value(result);
        }

        public override TypeCode ToTypeCode() {
            return TypeCode.Int32;
        }

        /// <summary>
        /// With checkOverflow, the unsigned path throws when a stored -1 (4294967295) is added to
        /// 1; the signed path throws for int.MaxValue + 1.
        /// </summary>
        public static ValueNode Add(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned) {
            int result;
            if (isUnsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                uint sum;
                if (checkOverflow)
                    sum = checked (leftValue + rightValue);
                else
                    sum = leftValue + rightValue;
                result = (int) sum;
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                if (checkOverflow)
                    result = checked (leftValue + rightValue);
                else
                    result = leftValue + rightValue;
            }
            return new Int32Value(result);
        }
    }
    

    private sealed partial class Int64Value : AccessorBase
    {
        /// <summary>
        /// The 64-bit value that every Int64Value member reads; the static helpers never modify it
        /// and build new instances instead.
        /// </summary>
        private long longValue;

        public override uint AsUInt32() {
            return (uint) this.longValue;
        }

        public override sbyte AsSByte() {
            return (sbyte) this.longValue;
        }

        public override byte AsByte() {
            return (byte) this.longValue;
        }

        public static ValueNode Or(ValueNode left, ValueNode right) {
            long result = left.AsInt64() | right.AsInt64();
            return new Int64Value(result);
        }

        public override ValueNode Unwrap() {
            return new Int64Value(this.longValue);
        }

        /// <summary>
        /// Produces an Int32Value code rather than a boolean: 4 when equal, 16 when left is
        /// smaller, 64 when left is larger. Signedness changes the answer: -1 against 1 gives 16
        /// when signed, but 64 when unsigned, because -1 reads as ulong.MaxValue.
        /// </summary>
        public static ValueNode CompareTo(ValueNode left, ValueNode right, bool isUnsigned) {
            int result;
            if (isUnsigned)
            {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                if (leftValue == rightValue)
                    result = 4;
                else if (leftValue < rightValue)
                    result = 16;
                else
                    result = 64;
            }
            else
            {
                long leftValue = left.AsInt64();
                long rightValue = right.AsInt64();
                if (leftValue == rightValue)
                    result = 4;
                else if (leftValue < rightValue)
                    result = 16;
                else
                    result = 64;
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// With checkOverflow, the unsigned path throws when the sum exceeds ulong.MaxValue; the
        /// signed path throws outside the long range.
        /// </summary>
        public static ValueNode Add(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned) {
            long result;
            if (isUnsigned)
            {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                ulong sum;
                if (checkOverflow)
                    sum = checked (leftValue + rightValue);
                else
                    sum = leftValue + rightValue;
                result = (long) sum;
            }
            else
            {
                long leftValue = left.AsInt64();
                long rightValue = right.AsInt64();
                if (checkOverflow)
                    result = checked (leftValue + rightValue);
                else
                    result = leftValue + rightValue;
            }
            return new Int64Value(result);
        }

        public static ValueNode Negate(ValueNode operand) {
            long result = -operand.AsInt64();
            return new Int64Value(result);
        }

        /// <summary>
        /// C# uses only the low 6 bits of count for 64-bit operands. The unsigned path fills with
        /// zeros and the signed path copies the sign bit.
        /// </summary>
        public static ValueNode ShiftRight(ValueNode left, ValueNode right, bool isUnsigned) {
            int count = right.AsInt32();
            if (isUnsigned)
                return new Int64Value((long) (left.AsUInt64() >> count));
            return new Int64Value(left.AsInt64() >> count);
        }

        /// <summary>
        /// Goes through AsNativeInt, so the address is whatever native integer that override
        /// produces.
        /// </summary>
        public override unsafe void* AsPointer() {
            return AsNativeInt().ToPointer();
        }

        /// <summary>
        /// Reading both operands as ulong changes the result for negative values, as in the 32-bit
        /// Remainder.
        /// </summary>
        public static ValueNode Remainder(ValueNode left, ValueNode right, bool isUnsigned) {
            if (isUnsigned)
            {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                return new Int64Value((long) (leftValue % rightValue));
            }
            long dividend = left.AsInt64();
            long divisor = right.AsInt64();
            return new Int64Value(dividend % divisor);
        }

        public override char AsChar() {
            return (char) this.longValue;
        }

        /// <summary>
        /// Values above 2^53 can lose precision: 9007199254740993 becomes 9007199254740992.0.
        /// </summary>
        public override double AsDouble() {
            return (double) this.longValue;
        }

        public override long AsInt64() {
            return this.longValue;
        }

        /// <summary>
        /// Keeps only the low 32 bits: 4294967301 (0x1_0000_0005) gives 5.
        /// </summary>
        public override int AsInt32() {
            return (int) this.longValue;
        }

        public override ushort AsUInt16() {
            return (ushort) this.longValue;
        }

        public override object GetValue() {
            return this.longValue;
        }

        public override float AsSingle() {
            return (float) this.longValue;
        }

        public override bool AsBoolean() {
            return this.longValue != 0L;
        }

        public override Type AsType() {
            return typeof (long);
        }

        /// <summary>
        /// Reinterprets the bits, so -1 gives 18446744073709551615, unlike Int32Value.AsUInt64,
        /// which zero-extends.
        /// </summary>
        public override ulong AsUInt64() {
            return (ulong) this.longValue;
        }
    }
}
