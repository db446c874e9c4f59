/*
 * Turns scrambled strings back into text by XOR-ing each character with a byte from a 16-byte key
 * read from an embedded resource. The resource name is itself rebuilt at runtime by XOR-ing a
 * fixed character array. Decrypt hands off to one shared Decryptor instance, made by its static
 * constructor on first use. That constructor resolves the resource name through a delegate and
 * reads the key once, so the first Decrypt call does all the loading.
 */
using System.IO;
using System.Reflection;

internal sealed class StringCipher
{
	public static string GetResourceName()
	{
		char[] array = "Ùøëýÿ".ToCharArray();
		int num = array.Length;
		while ((num -= -339237119 + 339237120) >= -64554738 + 64554738)
		{
			array[num] ^= (char)((1891646 >> 1) + -945680);
		}
		return new string(array);
	}

	public static string Decrypt(string value, int key)
	{
		return StringCipher.Decryptor.Instance.Transform(value, key);
	}

	private sealed class Decryptor
	{
		static Decryptor()
		{
			StringCipher.Decryptor.Instance = new StringCipher.Decryptor();
		}

		private Decryptor()
		{
			Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(StringCipher.Decryptor.resourceNameProvider.Invoke());
			if (manifestResourceStream != null)
			{
				this.keyBytes = new byte[16];
				manifestResourceStream.Read(this.keyBytes, 0, this.keyBytes.Length);
			}
		}

		public string Transform(string value, int key)
		{
			int num = value.Length;
			char[] array = value.ToCharArray();
			while ((num -= 1) >= -(~-1 << 5) >> 4)
			{
				// Both the key index and the OR mask come from key alone, so applying Transform
				// twice with the same key gives back the input, because XOR undoes itself.
				array[num] ^= (char)(this.keyBytes[key & -(-393285737 - 85781751) - 479067473] | key);
			}
			return new string(array);
		}

		private static readonly StringCipher.ResourceNameProvider resourceNameProvider = new StringCipher.ResourceNameProvider(StringCipher.GetResourceName);

		public static readonly StringCipher.Decryptor Instance;

		private byte[] keyBytes;
	}

	private delegate string ResourceNameProvider();
}
