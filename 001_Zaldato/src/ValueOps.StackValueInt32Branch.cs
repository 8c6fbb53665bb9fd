using System;
using System.Reflection;

public partial class ValueOps {
	private abstract partial class StackValue {
		/// <summary>
		/// Returns null instead of an empty string when there is no boxed value.
		/// </summary>
		public override string ToString() {
			object obj = GetValue();
			if (obj == null) {
				return null;
			}
			return Convert.ToString(obj);
		}

		public virtual object ConvertToType(Type targetType, bool asUnsigned) {
			throw new InvalidOperationException();
		}

		public virtual sbyte ToSByte() {
			return Convert.ToSByte(GetValue());
		}

		public virtual void AssignField(FieldInfo field, object value) {
			field.SetValue(GetValue(), value);
		}

		public virtual byte ToByte() {
			return Convert.ToByte(GetValue());
		}

		public virtual Type GetNativeType() {
			throw new InvalidOperationException();
		}

		public virtual double ToDouble() {
			return Convert.ToDouble(GetValue());
		}

		public virtual long ToInt64() {
			return Convert.ToInt64(GetValue());
		}

		public virtual ulong ToUInt64() {
			return Convert.ToUInt64(GetValue());
		}

		public virtual bool ToBoolean() {
			return Convert.ToBoolean(GetValue());
		}

		public virtual char ToChar() {
			return Convert.ToChar(GetValue());
		}
	}

	private abstract class AccessorBase : StackValue {
		public override TypeCode GetTypeCode() {
			return TypeCode.Empty;
		}

		protected AccessorBase() {
		}

		/// <summary>
		/// Accessor values unwrap to themselves.
		/// </summary>
		public override AccessorBase Unwrap() {
			return this;
		}
	}

	private sealed partial class Int32Value : AccessorBase {
		private int intValue;

		public static StackValue BitwiseOr(StackValue first, StackValue second) {
			return new Int32Value(first.AsInt32() | second.AsInt32());
		}

		public override int AsInt32() {
			return intValue;
		}

		/// <summary>
		/// When asUnsigned is set, the 32 bits are read as unsigned before narrowing, and overflow checks
		/// apply against that reading. For example, -1 with asUnsigned set and target Int32 becomes
		/// 4294967295 and throws OverflowException.
		/// </summary>
		public override object ConvertToType(Type targetType, bool asUnsigned) {
			if (targetType == typeof(IntPtr)) {
				if (IntPtr.Size == 4) {
					return new IntPtr(asUnsigned ? checked((int)(uint)intValue) : intValue);
				}
				// On a 64-bit process, asUnsigned zero-extends the value, so -1 becomes 4294967295 instead
				// of -1.
				return new IntPtr((!asUnsigned) ? intValue : ((uint)intValue));
			}
			if (targetType == typeof(UIntPtr)) {
				uint value;
				// Here asUnsigned skips the range check. Without it, a negative value throws
				// OverflowException.
				if (asUnsigned) {
					value = (uint)intValue;
				}
				else {
					value = checked((uint)intValue);
				}
				return new UIntPtr(value);
			}
			// Targets not listed below throw ArgumentException.
			switch (Type.GetTypeCode(targetType)) {
			case TypeCode.SByte:
				if (asUnsigned) {
					checked {
						return (sbyte)(uint)intValue;
					}
				}
				return checked((sbyte)intValue);
			case TypeCode.Int16:
				checked {
					if (asUnsigned) {
						return (short)(uint)intValue;
					}
					return (short)intValue;
				}
			case TypeCode.Int32:
				if (!asUnsigned) {
					return intValue;
				}
				return checked((int)(uint)intValue);
			case TypeCode.Int64:
				if (!asUnsigned) {
					return (long)intValue;
				}
				return (long)(uint)intValue;
			case TypeCode.Byte:
				checked {
					if (asUnsigned) {
						return (byte)(uint)intValue;
					}
					return (byte)intValue;
				}
			case TypeCode.UInt16:
				checked {
					if (asUnsigned) {
						return (ushort)(uint)intValue;
					}
					return (ushort)intValue;
				}
			case TypeCode.UInt32:
				if (!asUnsigned) {
					return checked((uint)intValue);
				}
				return (uint)intValue;
			case TypeCode.UInt64:
				if (!asUnsigned) {
					return checked((ulong)intValue);
				}
				return (ulong)(uint)intValue;
			case TypeCode.Double:
				if (!asUnsigned) {
					return (double)intValue;
				}
				return (double)(uint)intValue;
			default:
				throw new ArgumentException();
			}
		}

		/// <summary>
		/// Gives the same 32 bits as an unsigned node. For example, -1 becomes 4294967295.
		/// </summary>
		public override StackValue Self() {
			return new UInt32Node((uint)intValue);
		}

		public override object GetValue() {
			return intValue;
		}

		public static StackValue BitwiseAnd(StackValue left, StackValue right) {
			return new Int32Value(left.AsInt32() & right.AsInt32());
		}

		public override sbyte ToSByte() {
			return (sbyte)intValue;
		}

		public override TypeCode GetTypeCode() {
			return TypeCode.Int32;
		}

		/// <summary>
		/// The shift count is masked to its low five bits, so a count of 33 shifts by 1. isUnsigned
		/// selects a logical shift that fills with zeros; otherwise the shift copies the sign bit.
		/// </summary>
		public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned) {
			int result;
			if (isUnsigned) {
				result = (int)(left.AsUInt32() >> (right.AsInt32() & 0x1F));
			}
			else {
				result = left.AsInt32() >> (right.AsInt32() & 0x1F);
			}
			return new Int32Value(result);
		}

		public override void SetValue(object value) {
			intValue = Convert.ToInt32(value);
		}

		public override byte ToByte() {
			return (byte)intValue;
		}

		public override uint AsUInt32() {
			return (uint)intValue;
		}

		public override nuint AsNativeUInt() {
			return new UIntPtr((uint)intValue);
		}

		/// <summary>
		/// Zero-extends the value, so -1 gives 4294967295 and not ulong.MaxValue.
		/// </summary>
		public override ulong ToUInt64() {
			return (uint)intValue;
		}

		/// <summary>
		/// Any nonzero value, including negative ones, counts as true.
		/// </summary>
		public override bool ToBoolean() {
			return intValue != 0;
		}

		public override short AsInt16() {
			return (short)intValue;
		}

		public override StackValue Clone() {
			return new Int32Value(intValue);
		}

		public override char ToChar() {
			return (char)intValue;
		}

		/// <summary>
		/// isUnsigned selects an unsigned comparison. The result is 32 when equal, 64 when left is
		/// greater and 4 when left is less. With isUnsigned set, -1 (0xFFFFFFFF) compares greater than 1;
		/// without it, it compares less.
		/// </summary>
		public static StackValue CompareUnsigned(StackValue left, StackValue right, bool isUnsigned) {
			int result;
			if (isUnsigned) {
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				if (leftValue == rightValue) {
					result = 32;
				}
				else if (leftValue > rightValue) {
					result = 64;
				}
				else {
					result = 4;
				}
			}
			else {
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				if (leftValue == rightValue) {
					result = 32;
				}
				else if (leftValue > rightValue) {
					result = 64;
				}
				else {
					result = 4;
				}
			}
			return new Int32Value(result);
		}

		public override long ToInt64() {
			return intValue;
		}

		public static StackValue Negate(StackValue value) {
			return new Int32Value(-value.AsInt32());
		}

		/// <summary>
		/// A zero divisor throws DivideByZeroException on both paths. On the signed path,
		/// int.MinValue / -1 throws OverflowException. With isUnsigned set, both operands are divided as
		/// unsigned values and the bits are stored back as an int.
		/// </summary>
		public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned) {
			if (isUnsigned) {
				return new Int32Value((int)(left.AsUInt32() / right.AsUInt32()));
			}
			int dividend = left.AsInt32();
			int divisor = right.AsInt32();
			return new Int32Value(dividend / divisor);
		}

		public static StackValue ShiftLeft(StackValue left, StackValue right) {
			int value = left.AsInt32();
			int mask = 0x1F;
			int shift = right.AsInt32();
			int maskedShift = mask & shift;
			return new Int32Value(value << maskedShift);
		}

		/// <summary>
		/// isUnsigned treats both operands as unsigned, and checkOverflow makes overflow throw. With both set,
		/// 0xFFFFFFFF + 1 throws, while the unchecked form wraps to 0.
		/// </summary>
		public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
			int result;
			if (isUnsigned) {
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				if (checkOverflow) {
					// The cast back to int sits outside the checked block, so a valid unsigned sum
					// above int.MaxValue is stored as its bit pattern and does not throw.
					result = (int)checked(leftValue + rightValue);
				}
				else {
					result = (int)(leftValue + rightValue);
				}
			}
			else {
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				if (checkOverflow) {
					result = checked(leftValue + rightValue);
				}
				else {
					result = leftValue + rightValue;
				}
			}
			return new Int32Value(result);
		}

		public static StackValue BitwiseXor(StackValue left, StackValue right) {
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			return new Int32Value(leftValue ^ rightValue);
		}

		/// <summary>
		/// Uses the same flag meanings as Add. With isUnsigned and checkOverflow both set, 0 - 1 throws instead
		/// of wrapping.
		/// </summary>
		public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
			int result;
			if (isUnsigned) {
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				if (checkOverflow) {
					result = (int)checked(leftValue - rightValue);
				}
				else {
					result = (int)(leftValue - rightValue);
				}
			}
			else {
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				if (checkOverflow) {
					result = checked(leftValue - rightValue);
				}
				else {
					result = leftValue - rightValue;
				}
			}
			return new Int32Value(result);
		}

		public override ushort AsUInt16() {
			return (ushort)intValue;
		}

		public override nint ToNativeInt() {
			return new IntPtr(intValue);
		}

		public static StackValue BitwiseNot(StackValue value) {
			return new Int32Value(~value.AsInt32());
		}

		/// <summary>
		/// Values above 2^24 in magnitude can lose precision. For example, 16777217 becomes
		/// 16777216.
		/// </summary>
		public override float AsSingle() {
			return intValue;
		}

		/// <summary>
		/// Uses the same flag meanings as Add. For example, 65536 * 65536 throws when checked and
		/// gives 0 when unchecked.
		/// </summary>
		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
			int result;
			if (isUnsigned) {
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				if (checkOverflow) {
					result = (int)checked(leftValue * rightValue);
				}
				else {
					result = (int)(leftValue * rightValue);
				}
			}
			else {
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				int product;
				if (checkOverflow) {
					product = checked(leftValue * rightValue);
				}
				else {
					product = leftValue * rightValue;
				}
				result = product;
			}
			return new Int32Value(result);
		}

		public override double ToDouble() {
			return intValue;
		}

		/// <summary>
		/// Uses the same operand and divisor rules as Divide. The signed remainder takes the sign
		/// of the left operand, so -7 % 2 is -1.
		/// </summary>
		public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned) {
			if (isUnsigned) {
				uint unsignedLeft = left.AsUInt32();
				uint unsignedRight = right.AsUInt32();
				return new Int32Value((int)(unsignedLeft % unsignedRight));
			}
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			return new Int32Value(leftValue % rightValue);
		}
	}

	private sealed partial class BranchOperands : AccessorBase {
		private long longValue;

		/// <summary>
		/// Reads the operand through ToInt64, so any value type that overrides it can be inverted
		/// into a 64-bit result.
		/// </summary>
		public static StackValue BitwiseNot(StackValue value) {
			return new BranchOperands(~value.ToInt64());
		}

		public override sbyte ToSByte() {
			return (sbyte)longValue;
		}

		public override int AsInt32() {
			return (int)longValue;
		}

		public static StackValue BitwiseXor(StackValue left, StackValue right) {
			long leftValue = left.ToInt64();
			long rightValue = right.ToInt64();
			return new BranchOperands(leftValue ^ rightValue);
		}

		public override void SetValue(object value) {
			longValue = Convert.ToInt64(value);
		}

		public override object GetValue() {
			return longValue;
		}

		/// <summary>
		/// isUnsigned multiplies the 64-bit patterns as unsigned values, and checkOverflow makes overflow throw.
		/// The product is stored back as a long bit pattern.
		/// </summary>
		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned) {
			long result;
			if (isUnsigned) {
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				if (checkOverflow) {
					result = (long)checked(leftValue * rightValue);
				}
				else {
					result = (long)(leftValue * rightValue);
				}
			}
			else {
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				if (checkOverflow) {
					result = checked(leftValue * rightValue);
				}
				else {
					result = leftValue * rightValue;
				}
			}
			return new BranchOperands(result);
		}

		public override double ToDouble() {
			return longValue;
		}
	}
}
