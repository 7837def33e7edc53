// Stand-in for Unity's Standard Assets (UnityStandardAssets.Utility): the scripts only import the namespace and call nothing in it.
namespace UnityStandardAssets.Utility { }
