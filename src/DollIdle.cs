using UnityEngine;

public class DollIdle : StateMachineBehaviour
{
	public const float RareIdleChance = 0.5f;

	public static readonly string[] RareIdles = new string[]
	{
		"SpecialIdleHop", "SpecialIdleSquish", "SpecialIdleWave"
	};

    public static int NextIdleIndexId { get; private set; }
    public static int BaseIdleId { get; private set; }
    public static int[] RareIdleIds { get; private set; }
    float lastTime;

    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        BaseIdleId = Animator.StringToHash( "BaseIdle" );
        NextIdleIndexId = Animator.StringToHash( "NextIdleIndex" );
        RareIdleIds = new int[RareIdles.Length];
        for ( int i = 0; i < RareIdles.Length; ++i )
        {
            RareIdleIds[i] = Animator.StringToHash( RareIdles[i] );
        }
    }

    public override void OnStateUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        // Normalized time counts the loops in its whole part, so only its fraction is compared.
        var normalizedTime = stateInfo.normalizedTime % 1f;
        // Fires once per crossing of the halfway point; lastTime resets when the fraction wraps
        // back below 0.5 on a loop.
        if ( lastTime < RareIdleChance && normalizedTime >= RareIdleChance )
        {
            SelectNextIdle( animator );
        }
        lastTime = normalizedTime;
        base.OnStateUpdate( animator, stateInfo, layerIndex );
    }

    void SelectNextIdle( Animator animator )
    {
        var rand = Random.Range( 0.0f, 1.0f );
		// Values up to 0.5 pick a rare idle; NextIdleIndex 0 means the base idle and 1 to 3 map to
		// RareIdles.
		if ( rand > RareIdleChance )
		{
			animator.SetInteger( NextIdleIndexId, 0 );
		}
		else
		{
			var randInt = Random.Range( 0, RareIdleIds.Length );
			animator.SetInteger( NextIdleIndexId, 1 + randInt );
		}
    }
}
