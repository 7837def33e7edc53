// Stand-in for DOTween: the scripts only import its namespaces and call nothing in them.
namespace DG.Tweening { }
namespace DG.Tweening.Core { }
namespace DG.Tweening.Plugins.Options { }
