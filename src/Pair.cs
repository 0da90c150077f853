/// <summary>
/// Two ints (a key and its value, or a range from a to b). Equal pairs are the same dictionary key.
/// </summary>
public class Pair
{
	public int a;
	public int b;

	public Pair() {}

	public Pair(int a, int b)
	{
		this.a = a;
		this.b = b;
	}

	public override bool Equals(object obj)
	{
		Pair other = obj as Pair;
		return other != null && other.a == a && other.b == b;
	}

	public override int GetHashCode()
	{
		return a * 397 ^ b;
	}
}
