/*
 * Runs an automated play-through from the editor context menu. RunTest skips the tutorial and, if
 * no run is active, loops over assistant indexes 0 and 1. Each step waits until
 * currentShopkinTestCorutine is null, then starts a test that goes to selection, swaps the
 * assistant, begins a game, presses assist slot 0 three times as it becomes ready, and calls
 * PlayAgain. The running test clears that field when it ends, which lets the loop reach the next
 * index.
 */
using System.Collections;
using UnityEngine;

namespace QA
{
    public class AutomaticAssistAbilityTest : MonoBehaviour
    {
        private IEnumerator currentTestCorutine;

        private int currentShopkinIndex;
        private IEnumerator currentShopkinTestCorutine;

        [ContextMenu("Run Test")]
        private void RunTest()
        {
            TestHacks.SkipTutorial();

            // Repeated menu clicks start nothing while a run is active; the field is cleared when
            // the loop ends.
            if (currentTestCorutine == null)
            {
                currentTestCorutine = TestAllShopkinAbilities();
                StartCoroutine(currentTestCorutine);
            }
        }

        private IEnumerator TestShopkinAbility(int shopkinIndex)
        {
            TestHacks.GoToSelectionScreen();
            yield return new WaitForSeconds(1.0f);
            TestHacks.ReplaceCurrentAssistant(shopkinIndex);
            yield return new WaitForSeconds(1.0f);
            TestHacks.ConfirmTeamAndBeginGame();
            yield return new WaitForSeconds(4.0f);

            for (int i = 0; i < 3; i++)
            {
                // WaitUntil polls every frame until slot 0 is ready, so each of the three presses
                // waits for its own readiness.
                yield return new WaitUntil(() => Play.Shared.GetAssist(0).IsReady == true);
                Play.Shared.OnAssistButtonPressed(0);
            }      
            yield return new WaitForSeconds(4.0f);
            TestHacks.PlayAgain();
            currentShopkinTestCorutine = null;
            yield return null;
        }

        private IEnumerator TestAllShopkinAbilities()
        {
            for (int i = 0; i < 2; i++)
            {
                yield return new WaitUntil(() => currentShopkinTestCorutine == null);
                currentShopkinTestCorutine = TestShopkinAbility(i);
                StartCoroutine(TestShopkinAbility(i));
                Debug.Log("Testing shopkin");
            }

            yield return null;
            currentTestCorutine = null;
        }

        private void StopTest()
        {
            StopCoroutine("TestAllShopkinAbilities");
        }

    }
}
