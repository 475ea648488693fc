using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Core.Uids {
	[Serializable]
	public struct Uid : IEquatable<Uid> {
		/// <summary>
		/// Equal to a Uid holding 0, because default leaves the value at zero.
		/// </summary>
		public static readonly Uid Empty = default;
		public static readonly IEqualityComparer<Uid> Comparer = new ValueEqualityComparer();

		/// <summary>
		/// Both attributes let Unity and Json.NET serialize this private field.
		/// </summary>
		[SerializeField]
		[JsonProperty]
		private uint value;

		private Uid( uint value ) {
			this.value = value;
		}

		public bool Equals( Uid other ) => this.value == other.value;

		public override bool Equals( object obj ) {
			return obj is Uid other && this.Equals( other );
		}

		/// <summary>
		/// The unsigned value is reinterpreted as an int, so 4294967295 hashes to -1.
		/// </summary>
		public override int GetHashCode() => (int) this.value;

		public static explicit operator Uid( uint value ) => new(value);

		public static explicit operator uint( Uid uid ) => uid.value;

		public static bool operator ==( Uid a, Uid b ) => a.value == b.value;
		public static bool operator !=( Uid a, Uid b ) => a.value != b.value;

		public override string ToString() => $"Uid #{this.value}";

		/// <summary>
		/// Removes the five-character "Uid #" prefix written by ToString, so "Uid #42" parses to
		/// 42; shorter strings throw.
		/// </summary>
		public static Uid Parse( string value ) => (Uid) uint.Parse( value.Remove( 0, 5 ) );

		/// <summary>
		/// Matches the struct's own Equals and GetHashCode, for use in collections.
		/// </summary>
		private sealed class ValueEqualityComparer : IEqualityComparer<Uid> {
			public bool Equals( Uid x, Uid y ) => x.value == y.value;
			public int GetHashCode( Uid obj ) => (int) obj.value;
		}
	}
}
