/*
 * Pause menu that stops game time while open and restores it when closed. Exit and restart both
 * charge a life inside a save scope. Restart replays only if another life can be spent. Otherwise
 * it opens the no-lives dialog and replays only if that dialog reports a gain and the player has
 * lives.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PauseDialog: Singleton<PauseDialog>, BasicButton.IClickHandler, IMenuListener
{
    [SerializeField]
    private BasicButton exitButton;
    
    [SerializeField]
    private BasicButton restartButton;

    void IMenuListener.OnBackClicked()
    {
        Singleton<MenuController>.Shared.Hide(this);
    }

    void IMenuListener.OnBegan()
    {
        // A time scale of 0 makes Time.deltaTime zero, which freezes deltaTime-driven timers such
        // as assist cooldowns.
        Time.timeScale = 0.0f;
    }

    void IMenuListener.OnEnded()
    {
        // Runs on any close, including the back button, so time resumes on every exit path.
        Time.timeScale = 1.0f;
    }
    
    void IMenuListener.OnResumed()
    {
    }

    void IMenuListener.OnSuspended()
    {
    }

    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        if (source == exitButton)
        {
            using (var save = Persistence.BeginSave())
            {
                Singleton<Player>.Shared.TrySpendLife(save);
            }
            Singleton<MenuController>.Shared.Hide(this);
            Singleton<Game>.Shared.ReturnHome();
            return true;
        }
        else if (source == restartButton)
        {
            using (var save = Persistence.BeginSave())
            {
                Singleton<Player>.Shared.TrySpendLife(save);
            }
            if (Singleton<Player>.Shared.CanSpendLife())
            {
                Singleton<MenuController>.Shared.Hide(this);
                Singleton<Game>.Shared.PlayAgain();
            }
            else
            {
                // The pause menu stays open beneath this dialog, so a declined or failed result
                // leaves the player on the pause screen.
                Singleton<NoLivesDialog>.Shared.Show().DidResolve((bool success) =>
                {
                    if (success && Singleton<Player>.Shared.Lives > 0)
                    {
                        Singleton<MenuController>.Shared.Hide(this);
                        Singleton<Game>.Shared.PlayAgain();
                    }
                });
            }
            return true;
        }
        return false;
    }
    
    protected void Awake()
    {
        Register();
    }
    
    public void Show()
    {
        Time.timeScale = 0.0f;
        Singleton<MenuController>.Shared.Show(this);
    }
}
