/*
 * An amount of cash in whole units, signed: income is positive and spending negative. Ints and
 * floats turn into money implicitly, a float dropping its fraction as an int cast does (2.9 gives
 * 2, -2.9 gives -2). Money reads as a float where one is expected, so scaling it by a rate gives a
 * float; turning it into an int takes an explicit cast. Saved as its one public field.
 */
namespace Game.Session.Sim
{
	public struct Money : System.IEquatable<Money>
	{
		public static readonly Money ZERO = new Money(0);

		public int value;

		public Money(int value)
		{
			this.value = value;
		}

		public Money(float value)
		{
			this.value = (int)value;
		}

		public static implicit operator Money(int value) { return new Money(value); }
		public static implicit operator Money(float value) { return new Money(value); }
		public static explicit operator int(Money money) { return money.value; }
		public static implicit operator float(Money money) { return money.value; }

		public static Money operator -(Money a) { return new Money(-a.value); }
		public static Money operator +(Money a, Money b) { return new Money(a.value + b.value); }
		public static Money operator -(Money a, Money b) { return new Money(a.value - b.value); }

		public static bool operator ==(Money a, Money b) { return a.value == b.value; }
		public static bool operator !=(Money a, Money b) { return a.value != b.value; }
		public static bool operator <(Money a, Money b) { return a.value < b.value; }
		public static bool operator >(Money a, Money b) { return a.value > b.value; }
		public static bool operator <=(Money a, Money b) { return a.value <= b.value; }
		public static bool operator >=(Money a, Money b) { return a.value >= b.value; }

		public bool Equals(Money other) { return value == other.value; }
		public override bool Equals(object obj) { return obj is Money other && Equals(other); }
		public override int GetHashCode() { return value; }
		public override string ToString() { return value.ToString(); }
	}
}
