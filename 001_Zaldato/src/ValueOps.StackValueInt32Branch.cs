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

		public virtual object ConvertToType(Type d, bool e) {
			throw new InvalidOperationException();
		}

		public virtual sbyte ToSByte() {
			return Convert.ToSByte(GetValue());
		}

		public virtual void AssignField(FieldInfo d, object e) {
			d.SetValue(GetValue(), e);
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
		/// When e is set, the 32 bits are read as unsigned before narrowing, and overflow checks
		/// apply against that reading. For example, -1 with e set and target Int32 becomes
		/// 4294967295 and throws OverflowException.
		/// </summary>
		public override object ConvertToType(Type d, bool e) {
			if (d == typeof(IntPtr)) {
				if (IntPtr.Size == 4) {
					return new IntPtr(e ? checked((int)(uint)intValue) : intValue);
				}
				// On a 64-bit process, e zero-extends the value, so -1 becomes 4294967295 instead
				// of -1.
				return new IntPtr((!e) ? intValue : ((uint)intValue));
			}
			if (d == typeof(UIntPtr)) {
				uint value;
				// Here e skips the range check. Without e, a negative value throws
				// OverflowException.
				if (e) {
					value = (uint)intValue;
				}
				else {
					value = checked((uint)intValue);
				}
				return new UIntPtr(value);
			}
			// Targets not listed below throw ArgumentException.
			switch (Type.GetTypeCode(d)) {
			case TypeCode.SByte:
				if (e) {
					checked {
						return (sbyte)(uint)intValue;
					}
				}
				return checked((sbyte)intValue);
			case TypeCode.Int16:
				checked {
					if (e) {
						return (short)(uint)intValue;
					}
					return (short)intValue;
				}
			case TypeCode.Int32:
				if (!e) {
					return intValue;
				}
				return checked((int)(uint)intValue);
			case TypeCode.Int64:
				if (!e) {
					return (long)intValue;
				}
				return (long)(uint)intValue;
			case TypeCode.Byte:
				checked {
					if (e) {
						return (byte)(uint)intValue;
					}
					return (byte)intValue;
				}
			case TypeCode.UInt16:
				checked {
					if (e) {
						return (ushort)(uint)intValue;
					}
					return (ushort)intValue;
				}
			case TypeCode.UInt32:
				if (!e) {
					return checked((uint)intValue);
				}
				return (uint)intValue;
			case TypeCode.UInt64:
				if (!e) {
					return checked((ulong)intValue);
				}
				return (ulong)(uint)intValue;
			case TypeCode.Double:
				if (!e) {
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

		public static StackValue BitwiseAnd(StackValue f, StackValue s) {
			return new Int32Value(f.AsInt32() & s.AsInt32());
		}

		public override sbyte ToSByte() {
			return (sbyte)intValue;
		}

		public override TypeCode GetTypeCode() {
			return TypeCode.Int32;
		}

		/// <summary>
		/// The shift count is masked to its low five bits, so a count of 33 shifts by 1. Flag
		/// selects a logical shift that fills with zeros; otherwise the shift copies the sign bit.
		/// </summary>
		public static StackValue ShiftRight(StackValue left, StackValue right, bool flag) {
			int num;
			if (flag) {
				num = (int)(left.AsUInt32() >> (right.AsInt32() & 0x1F));
			}
			else {
				num = left.AsInt32() >> (right.AsInt32() & 0x1F);
			}
			return new Int32Value(num);
		}

		public override void SetValue(object d) {
			intValue = Convert.ToInt32(d);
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
			int num = intValue;
			return new Int32Value(num);
		}

		public override char ToChar() {
			return (char)intValue;
		}

		/// <summary>
		/// Flag selects an unsigned comparison. The result is 32 when equal, 64 when left is
		/// greater and 4 when left is less. With flag set, -1 (0xFFFFFFFF) compares greater than 1;
		/// without it, it compares less.
		/// </summary>
		public static StackValue CompareUnsigned(StackValue left, StackValue right, bool flag) {
			int num;
			if (flag) {
				uint num2 = left.AsUInt32();
				uint num3 = right.AsUInt32();
				if (num2 == num3) {
					num = 32;
				}
				else if (num2 > num3) {
					num = 64;
				}
				else {
					num = 4;
				}
			}
			else {
				int num4 = left.AsInt32();
				int num5 = right.AsInt32();
				if (num4 == num5) {
					num = 32;
				}
				else if (num4 > num5) {
					num = 64;
				}
				else {
					num = 4;
				}
			}
			return new Int32Value(num);
		}

		public override long ToInt64() {
			return intValue;
		}

		public static StackValue Negate(StackValue d) {
			return new Int32Value(-d.AsInt32());
		}

		/// <summary>
		/// A zero divisor throws DivideByZeroException on both paths. On the signed path,
		/// int.MinValue / -1 throws OverflowException. With flag set, both operands are divided as
		/// unsigned values and the bits are stored back as an int.
		/// </summary>
		public static StackValue Divide(StackValue left, StackValue right, bool flag) {
			if (flag) {
				return new Int32Value((int)(left.AsUInt32() / right.AsUInt32()));
			}
			StackValue left2 = left;
			int num = left2.AsInt32();
			StackValue right2 = right;
			int right3 = right2.AsInt32();
			return new Int32Value(num / right3);
		}

		public static StackValue ShiftLeft(StackValue left, StackValue right) {
			StackValue left2 = left;
			int num = left2.AsInt32();
			int num2 = 0x1F;
			StackValue right2 = right;
			int num3 = right2.AsInt32();
			int right3 = num2 & num3;
			return new Int32Value(num << right3);
		}

		/// <summary>
		/// Flag2 treats both operands as unsigned, and flag makes overflow throw. With both set,
		/// 0xFFFFFFFF + 1 throws, while the unchecked form wraps to 0.
		/// </summary>
		public static StackValue Add(StackValue left, StackValue right, bool flag, bool flag2) {
			int num;
			if (flag2) {
				uint num2 = left.AsUInt32();
				uint num3 = right.AsUInt32();
				if (flag) {
					// The cast back to int sits outside the checked block, so a valid unsigned sum
					// above int.MaxValue is stored as its bit pattern and does not throw.
					num = (int)checked(num2 + num3);
				}
				else {
					num = (int)(num2 + num3);
				}
			}
			else {
				StackValue left2 = left;
				int num4 = left2.AsInt32();
				StackValue right2 = right;
				int right3 = right2.AsInt32();
				if (flag) {
					num = checked(num4 + right3);
				}
				else {
					num = num4 + right3;
				}
			}
			return new Int32Value(num);
		}

		public static StackValue BitwiseXor(StackValue left, StackValue right) {
			int num = left.AsInt32();
			StackValue right2 = right;
			int right3 = right2.AsInt32();
			return new Int32Value(num ^ right3);
		}

		/// <summary>
		/// Uses the same flag meanings as Add. With flag2 and flag both set, 0 - 1 throws instead
		/// of wrapping.
		/// </summary>
		public static StackValue Subtract(StackValue left, StackValue right, bool flag, bool flag2) {
			int num;
			if (flag2) {
				uint num2 = left.AsUInt32();
				uint num3 = right.AsUInt32();
				if (flag) {
					num = (int)checked(num2 - num3);
				}
				else {
					num = (int)(num2 - num3);
				}
			}
			else {
				StackValue left2 = left;
				int num4 = left2.AsInt32();
				StackValue right2 = right;
				int right3 = right2.AsInt32();
				if (flag) {
					num = checked(num4 - right3);
				}
				else {
					num = num4 - right3;
				}
			}
			return new Int32Value(num);
		}

		public override ushort AsUInt16() {
			return (ushort)intValue;
		}

		public override nint ToNativeInt() {
			return new IntPtr(intValue);
		}

		public static StackValue BitwiseNot(StackValue d) {
			return new Int32Value(~d.AsInt32());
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
		public static StackValue Multiply(StackValue left, StackValue right, bool flag, bool flag3) {
			int num;
			if (flag3) {
				uint left2 = left.AsUInt32();
				uint num2 = right.AsUInt32();
				if (flag) {
					num = (int)checked(left2 * num2);
				}
				else {
					num = (int)(left2 * num2);
				}
			}
			else {
				StackValue left3 = left;
				int num5 = left3.AsInt32();
				StackValue right2 = right;
				int num6 = right2.AsInt32();
				int num7;
				if (flag) {
					num7 = checked(num5 * num6);
				}
				else {
					num7 = num5 * num6;
				}
				num = num7;
			}
			return new Int32Value(num);
		}

		public override double ToDouble() {
			return intValue;
		}

		/// <summary>
		/// Uses the same operand and divisor rules as Divide. The signed remainder takes the sign
		/// of the left operand, so -7 % 2 is -1.
		/// </summary>
		public static StackValue Remainder(StackValue left, StackValue right, bool flag) {
			if (flag) {
				uint num = left.AsUInt32();
				uint num2 = right.AsUInt32();
				return new Int32Value((int)(num % num2));
			}
			int left2 = left.AsInt32();
			int right2 = right.AsInt32();
			return new Int32Value(left2 % right2);
		}
	}

	private sealed partial class BranchOperands : AccessorBase {
		private long longValue;

		/// <summary>
		/// Reads the operand through ToInt64, so any value type that overrides it can be inverted
		/// into a 64-bit result.
		/// </summary>
		public static StackValue BitwiseNot(StackValue d) {
			return new BranchOperands(~d.ToInt64());
		}

		public override sbyte ToSByte() {
			return (sbyte)longValue;
		}

		public override int AsInt32() {
			return (int)longValue;
		}

		public static StackValue BitwiseXor(StackValue left, StackValue right) {
			long num = left.ToInt64();
			long num2 = right.ToInt64();
			return new BranchOperands(num ^ num2);
		}

		public override void SetValue(object d) {
			longValue = Convert.ToInt64(d);
		}

		public override object GetValue() {
			return longValue;
		}

		/// <summary>
		/// Flag2 multiplies the 64-bit patterns as unsigned values, and flag1 makes overflow throw.
		/// The product is stored back as a long bit pattern.
		/// </summary>
		public static StackValue Multiply(StackValue left, StackValue right, bool flag1, bool flag2) {
			long num;
			if (flag2) {
				ulong left2 = left.ToUInt64();
				ulong num2 = right.ToUInt64();
				if (flag1) {
					num = (long)checked(left2 * num2);
				}
				else {
					num = (long)(left2 * num2);
				}
			}
			else {
				long num3 = left.ToInt64();
				long num4 = right.ToInt64();
				if (flag1) {
					num = checked(num3 * num4);
				}
				else {
					num = num3 * num4;
				}
			}
			return new BranchOperands(num);
		}

		public override double ToDouble() {
			return longValue;
		}
	}
}
