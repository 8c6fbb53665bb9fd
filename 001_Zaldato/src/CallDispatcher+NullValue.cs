/*
 * Wraps an arbitrary object reference as a stack value that is true when non-null. CompareValues
 * compares two stack values by the reference identity of their raw values and returns the outcome
 * as an integer flag value.
 */
using System;

public partial class CallDispatcher
{
	private sealed class NullValue : AccessorBase
	{
		private object objectValue;

		public static StackValue CompareValues(StackValue left, StackValue right)
		{
			object leftValue = left.GetRawValue();
			object rightValue = right.GetRawValue();
			int result;
			// Reference equality, not Equals. Two nulls or the same object match, but two separate
			// boxes of the number 5 do not.
			if (leftValue == rightValue)
			{
				result = 4;
			}
			else if (rightValue != null)
			{
				result = 1;
			}
			else
			{
				result = 64;
			}
			return new BinaryFactory(result);
		}

		public override void Assign(object value)
		{
			objectValue = value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override StackValue Copy()
		{
			return new NullValue(objectValue);
		}

		public override object GetRawValue()
		{
			return objectValue;
		}

		public override bool AsBoolean()
		{
			return objectValue != null;
		}

		public NullValue(object value)
		{
			objectValue = value;
		}
	}
}
