/*
 * Loads Unity objects by name from a group of assets, where the concrete group reads one
 * AssetBundle file. The generic helpers cast the untyped result, and LoadPrefab loads a GameObject
 * and returns one of its components.
 */
using System;

using UnityEngine;
using Object = UnityEngine.Object;

public abstract class AssetGroup
{
	protected abstract Object LoadAsset( string assetName );
	public abstract Object[] LoadAssets( string assetName );
	
	public Ty LoadAsset< Ty >( string assetName ) where Ty : Object
	{
		// A loaded object of another type makes this cast throw InvalidCastException.
		return ( Ty )LoadAsset( assetName );
	}
	
	public ComponentTy LoadPrefab< ComponentTy >( string assetName ) where ComponentTy : Component
	{
		var go = LoadAsset< GameObject >( assetName );
		return go.GetComponent< ComponentTy >();
	}

	public static AssetGroup CreateStreamed( string path )
	{
		return new StreamedAssetGroup( path );
	}
}

public class StreamedAssetGroup : AssetGroup
{
	AssetBundle assetBundle;
	
	public StreamedAssetGroup( string path )
	{
		string url = Application.dataPath + "!assets";
		// The bundle is opened once here and reused by every later load from this group.
		assetBundle = AssetBundle.LoadFromFile( url + "/" + path );
	}
	
	protected override Object LoadAsset( string assetName )
	{
		return assetBundle.LoadAsset( assetName );
	}

	public override Object[] LoadAssets( string assetName )
	{
		// Returns the named asset together with its sub-assets, such as sprites held inside one
		// texture.
		return assetBundle.LoadAssetWithSubAssets( assetName );
	}
}
