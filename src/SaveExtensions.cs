/*
 * Stores dates, booleans and enum values through an ISave by turning each into a string or int the
 * save already accepts.
 */
using System;
using UnityEngine;

public static class SaveExtensions {
	public static void SetDate(this Persistence.ISave @this, string key, DateTime val, DateTimeKind kind) {
		// A kind of Unspecified skips both conversions, so val is written as given.
		if ( kind == DateTimeKind.Local && val.Kind != DateTimeKind.Local )
			val = val.ToLocalTime();
		
		if ( kind == DateTimeKind.Utc && val.Kind != DateTimeKind.Utc )
			val = val.ToUniversalTime();
		
		// Invariant culture keeps the stored text independent of the machine's locale.
		@this.SetString( key, val.ToString( Persistence.AnRFCDateFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo ) );
	}
	
	public static void SetBool(this Persistence.ISave @this, string key, bool val)
		{ @this.SetInt( key, val ? 1 : 0 ); }
	
	/// <summary>
	/// Stores the member name, so renaming an enum member changes what is written.
	/// </summary>
	public static void SetEnum<EnumTy>(this Persistence.ISave @this, string key, EnumTy val)
		{ @this.SetString( key, val.ToString() ); }
}
