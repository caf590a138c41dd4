using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Torritix.Obviria.FrameworkCore.Collections;

namespace Torritix.Obviria.FrameworkCore.Security
{
	/// <summary>
	/// Wraps an RSA public key held as a CSP blob. Equality, hashing and ToString depend only on
	/// the blob bytes, not on the provider.
	/// </summary>
	[Serializable]
	[DataContract(Name = "PublicKey")]
	public sealed class PublicKey : IDisposable
	{
		[DataMember(Name = "Value")]
		private readonly byte[] _Value;

		/// <summary>
		/// Not readonly because deserialization skips the constructor, and OnDeserializing must set
		/// it again.
		/// </summary>
		private Lazy<RSACryptoServiceProvider> _Provider;

		internal PublicKey(byte[] value)
		{
			if (value == null) throw new ArgumentNullException(nameof(value));

			_Value    = value;
			// The provider is built on first use, so a malformed blob fails in Encrypt or
			// VerifyHash rather than here.
			_Provider = new Lazy<RSACryptoServiceProvider>(CreateProvider);
		}

		#region Object Inherited Interface

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			return (int)ArrayEx.GetHashCode(_Value, 0u);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var key = obj as PublicKey;
			return (object)key != null && ArrayEx.Equals(_Value, key._Value);
		}

		/// <inheritdoc />
		/// <summary>
		/// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
		/// </returns>
		public override string ToString()
		{
			return ConvertEx.HexStringEncode(_Value);
		}

		#endregion

		public byte[] Encrypt(byte[] symmetricKey)
		{
			// true selects OAEP padding rather than PKCS#1 v1.5, and the decrypting side must use
			// the same padding.
			return _Provider.Value.Encrypt(symmetricKey, true);
		}

		public bool VerifyHash(byte[] hash, string hashAlgorithmName, Signature signature)
		{
			return _Provider.Value.VerifyHash(hash, hashAlgorithmName, signature.AsByteArray());
		}

		/// <summary>
		/// Returns the stored array itself, so a caller that changes it changes this key, its hash
		/// code and its equality.
		/// </summary>
		internal byte[] AsByteArray()
		{
			return _Value;
		}

		#region Deserialization

		/// <summary>
		/// Runs before any field is set. The factory reads _Value only when first used, and by then
		/// the field has been restored.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			_Provider = new Lazy<RSACryptoServiceProvider>(CreateProvider);
		}

		private RSACryptoServiceProvider CreateProvider()
		{
			var provider = new RSACryptoServiceProvider();
			provider.ImportCspBlob(_Value);
			return provider;
		}

		#endregion

		#region IDisposable Inherited Interface

		/// <inheritdoc />
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Disposes only a provider that was actually created, so a key that was never used
			// costs nothing here.
			if (_Provider.IsValueCreated)
			{
				_Provider.Value.Dispose();
			}
		}

		#endregion

		#region Operators

		/// <summary>
		/// Implements the ==.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the equation ==</returns>
		public static bool operator == (PublicKey left, PublicKey right)
		{
			// object.Equals handles nulls, so two null keys compare equal and a null never equals
			// a key.
			return object.Equals(left, right);
		}

		/// <summary>
		/// Implements the !=.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the equation !=</returns>
		public static bool operator != (PublicKey left, PublicKey right)
		{
			return !object.Equals(left, right);
		}

		#endregion
	}
}
