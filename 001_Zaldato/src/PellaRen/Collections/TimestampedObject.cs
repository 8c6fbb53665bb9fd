/*
 * Pairs a value of any type T with a long timestamp, both held privately.
 */
namespace PellaRen.Collections {
	public class TimestampedObject<T> {
		private long timestamp;
		private T value;
	}
}
