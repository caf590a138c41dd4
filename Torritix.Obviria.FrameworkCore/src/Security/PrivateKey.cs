using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Torritix.Obviria.FrameworkCore.Collections;

namespace Torritix.Obviria.FrameworkCore.Security
{
	[Serializable]
	[DataContract(Name = "PrivateKey")]
	public sealed class PrivateKey : IDisposable
	{
		[DataMember(Name = "Value")]
		private readonly byte[] _Value;

		private Lazy<RSACryptoServiceProvider> _Provider;

		internal PrivateKey(byte[] value)
		{
			if (value == null) throw new ArgumentNullException(nameof(value));

			_Value    = value;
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
			var key = obj as PrivateKey;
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
			return nameof(PrivateKey);
		}

		#endregion

		public byte[] Decrypt(byte[] encryptedSymmetricKey)
		{
			return _Provider.Value.Decrypt(encryptedSymmetricKey, true);
		}

		public Signature SignHash(byte[] hash, string hashAlgorithmName)
		{
			return new Signature(_Provider.Value.SignHash(hash, hashAlgorithmName));
		}

		internal byte[] AsByteArray()
		{
			return _Value;
		}

		#region Deserialization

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
		public static bool operator == (PrivateKey left, PrivateKey right)
		{
			return object.Equals(left, right);
		}

		/// <summary>
		/// Implements the !=.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the equation !=</returns>
		public static bool operator != (PrivateKey left, PrivateKey right)
		{
			return !object.Equals(left, right);
		}

		#endregion
	}
}
