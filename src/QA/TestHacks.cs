/*
 * Test cheats applied from Update while the component is enabled. Hearts and time scale are
 * handled every frame. Assist charge, time and the ability cycle act only while play is running.
 * The ability cycle is a chain of coroutines that activates team members' assists in turn, indices
 * 0, 1, 2, and replaces the team after every third activation. OnEnable saves the time scale and
 * OnDisable restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QA
{
    public class TestHacks : MonoBehaviour
    {
        public bool EnableUnlimitedHelperCharge;
        public bool EnableUnlimitedTime;
        public bool EnableUnlimitedHearts;
        /// <summary>
        /// Written to Time.timeScale every Update, overriding any other time scale change while
        /// this component is enabled.
        /// </summary>
        [RangeAttribute(0, 10)]
        public float TimeScaleMultiplier = 1;

        [Header("Abilities")]
        public bool CycleAssistAbilities;
        [SerializeField]
        Character[] manualTeamSelect;

        /// <summary>
        /// Set while an ability coroutine chain is in progress, so Update does not start a second
        /// one.
        /// </summary>
        bool calledAbilityMethod;
        /// <summary>
        /// Team slot whose assist the next RunAbilities activates, cycling 0, 1, 2.
        /// </summary>
        int index;
        /// <summary>
        /// Activations since the last team replacement, reset to 0 at 3.
        /// </summary>
        int abilitiesRan;

        [SerializeField]
        float delay = 3f;

        /// <summary>
        /// Time scale saved in OnEnable and written back in OnDisable.
        /// </summary>
        float _originalTimeScale = 1.0f;
        List<Character> candidates = new List<Character>();
        List<Character> currentTeam = new List<Character>();

        void Update()
        {
            // Runs even when play is not running.
            if (EnableUnlimitedHearts)
            {
                FillUpHearts();
            }
            
            Time.timeScale = 1 * TimeScaleMultiplier;

            if (!Play.Shared.State.Equals(Play.States.Running))
                return;

            if (EnableUnlimitedHelperCharge)
            {
                FillUpAssistCharge();
            }

            if (EnableUnlimitedTime)
            {
                IncreaseTimeLeft();
            }

            // The flag makes this start only once; after that the coroutine chain keeps itself
            // going by calling CycleAbilityMethod again, and this starts it anew when it stopped.
            if (CycleAssistAbilities && !calledAbilityMethod && !Play.Shared.IsAssistActive)
            {
                calledAbilityMethod = true;
                CycleAbilityMethod();
            }
        }

        [ContextMenu("SkipTutorial")]
        public static void SkipTutorial()
        {
            Tutorial.Shared.SkipTutorial();
        }

        /// <summary>
        /// Always replaces team slot 0 with the character at the given index.
        /// </summary>
        public static void ReplaceCurrentAssistant(int newShopkinIndex)
        {
            Team.Shared.ReplaceMember(0, Shopdex.Main.Characters[newShopkinIndex]);
        }

        [ContextMenu("GoToSelectionScreen")]
        public static void GoToSelectionScreen()
        {
            Game.Shared.BeginTeamSelection();
        }

        public static void PlayAgain()
        {
            Game.Shared.PlayAgain();
        }

        [ContextMenu("ConfirmTeamAndBeginGame")]
        public static void ConfirmTeamAndBeginGame()
        {
            Game.Shared.ConfirmTeam();
        }

        /// <summary>
        /// Adds one charge per frame while the stock is below 3.
        /// </summary>
        void FillUpAssistCharge()
        {
            if (Singleton<Play>.Shared.AssistStock < 3)
            {
                Singleton<Play>.Shared.GainAssistCharge(1f, 0f);
            }
        }

        /// <summary>
        /// Adds 60 seconds whenever 59 or fewer remain, e.g. 30 becomes 90, so the timer does not
        /// reach zero.
        /// </summary>
        void IncreaseTimeLeft()
        {
            if (Singleton<Play>.Shared.PlayTimeRemaining <= 59f)
            {
                Singleton<Play>.Shared.IncreaseTimer(60f);
            }
        }

        /// <summary>
        /// Adds one life per frame while below 5, each inside its own save scope.
        /// </summary>
        void FillUpHearts()
        {
            if (Singleton<Player>.Shared.Lives < 5)
            {
                using (Persistence.ISave save = Persistence.BeginSave())
                {
                    Singleton<Player>.Shared.GainLives(1, Player.EconomyEvents.Debugging, save);
                }
            }
        }

        void CycleAbilityMethod()
        {
            // Cleared when no coroutine starts, so Update starts the cycle again.
            calledAbilityMethod = Play.Shared.State == Play.States.Running && !Play.Shared.IsAssistActive;
            if (Play.Shared.State == Play.States.Running)
            {
                if (!Play.Shared.IsAssistActive)
                {
                    StartCoroutine(RunAbilities(index, delay));
                }

                // The index advances even when no coroutine was started because an assist was
                // active.
                if (index < 2)
                    index++;
                else
                    index = 0;
            }
        }

        /// <summary>
        /// Waits delay, grants 3 charges, waits delay/2, then activates the slot's assist. With
        /// delay 3 the activation comes 4.5 seconds after the start. It then waits for the assist
        /// to finish and calls CycleAbilityMethod to continue the chain.
        /// </summary>
        IEnumerator RunAbilities(int charIndex, float delay)
        {
            yield return new WaitForSeconds(delay);
            Singleton<Play>.Shared.GainAssistCharge(3, 0);
            Character[] chars = Team.Shared.GetMembers();

            yield return new WaitForSeconds(delay/2);
            // The member's assist is set to not running and ready before ActivateAssist is called.
            chars[charIndex].Assist.IsRunning = false;
            chars[charIndex].Assist.IsReady = true;

            Singleton<Play>.Shared.ActivateAssist(charIndex);
            abilitiesRan++;
            // Every third activation swaps in a new team, counting across the chain.
            if(abilitiesRan >= 3)
            {
                ReplaceTeam();
                abilitiesRan = 0;
            }

            while (Singleton<Play>.Shared.IsAssistActive)
            {
                yield return null;
            }

            CycleAbilityMethod();
        }

        /// <summary>
        /// Gathers every member of every colour group, removes each current member and each pick,
        /// and fills three slots. A slot comes from manualTeamSelect when that array has an entry
        /// for it; otherwise it is drawn at random from the remaining candidates. For example, a
        /// single manual entry sets slot 0 and randomizes slots 1 and 2. currentTeam is only ever
        /// added to.
        /// </summary>
        void ReplaceTeam()
        {
            candidates.Clear();
            for(int i = 0; i < Shopdex.Main.ColourGroups.Length; i++)
            {
                for (int iM = 0; iM < Shopdex.Main.ColourGroups[i].Members.Length; iM++)
                {
                    candidates.Add(Shopdex.Main.ColourGroups[i].Members[iM]);
                }
            }

            Character[] newChars = new Character[3];

            for (int i = 0; i < 3; i++)
            {
                //Save the current character in case we call this method again
                currentTeam.Add(Team.Shared.GetMember(i));

                //Remove the current character out of our list
                candidates.Remove(Team.Shared.GetMember(i));

                //Pick a new random character out the candidate list
                int rando = UnityEngine.Random.Range(0, candidates.Count);

                if (manualTeamSelect.Length > i)
                    newChars[i] = manualTeamSelect[i];
                else
                    newChars[i] = candidates[rando];
                candidates.Remove(newChars[i]);
            }
            Team.Shared.SetMembers(newChars);
        }

        void OnEnable()
        {
            // Saved here so that OnDisable can undo the per-frame overrides.
            _originalTimeScale = Time.timeScale;
        }

        void OnDisable()
        {
            Time.timeScale = _originalTimeScale;
        }
    }
}
