/*
 * Refills lives one per fixed delay up to _maxLives, keeping the UTC tick time at which the next
 * life is due in ObscuredPrefs so the countdown outlasts restarts. Initialise catches up on lives
 * that came due before it ran. UpdateTime grants lives after that and reports the remaining ticks
 * to LivesManager. The lives-changed handler starts a countdown when lives fall from the maximum,
 * and -1 means no countdown is running.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using VelraVel.Common.Runtime.Attributes;
using System;
using UnityEngine;
using VelraVel.Common.Runtime.Utils;

[CreateAssetMenu(fileName = "Extra Lives Manager")]
public class ExtraLivesManager : IRealtime
{
    [NonSerialized]
    const string Key = "date-for-next-life";
    [SerializeField]
    private uint _maxLives;

    [NonSerialized]
    private long _dateInTicksForNextLife;
    [NonSerialized]
    private LivesManager _livesManager;

    public override void Initialise()
    {
        _livesManager = SingletonMonoBehaviour<LivesManager>.Instance;
        _livesManager.OnLivesValueChanged  += OnLivesValueChanged;
        if(_livesManager.Lives >= _maxLives)
        {
            return;
        }

        _dateInTicksForNextLife = ObscuredPrefs.GetLong(Key, DateTime.UtcNow.Ticks + _delay);
        
        var currentTime = DateTime.UtcNow.Ticks;
        var diff = Math.Abs(_dateInTicksForNextLife-currentTime);

        if(_dateInTicksForNextLife < currentTime)
        {
            // Every full delay past the due time earns one more life: with a 30-minute delay and a
            // due time 70 minutes ago, 1 + 70/30 = 3 lives are granted before AddLives caps them
            // at the maximum.
            AddLives(1u + (uint) (diff / _delay));
            
            if(_livesManager.Lives < _maxLives)
            {
                // The next life keeps the original schedule: in the same case 70 % 30 = 10 minutes
                // are already spent, so it is due in 20 minutes.
                _dateInTicksForNextLife = currentTime + (_delay - diff % _delay);
                ObscuredPrefs.SetLong(Key, _dateInTicksForNextLife);
                ObscuredPrefs.Save();
                _livesManager.UpdateExtraLivesDelay(true, _dateInTicksForNextLife-currentTime);
            }
            else
            {
                _dateInTicksForNextLife = -1;
                _livesManager.UpdateExtraLivesDelay(false, -1);
            }
        }
        else
        {   
            _livesManager.UpdateExtraLivesDelay(true, _dateInTicksForNextLife-currentTime);
        }
    }

    public override void UpdateTime()
    {
        if(_livesManager.Lives >= _maxLives)
        {
            _livesManager.UpdateExtraLivesDelay(false, -1);
            return;
        }

        var diff = _dateInTicksForNextLife - DateTime.UtcNow.Ticks;

        if(diff <= 0)
        {
            // Only one life is granted per call, and the new countdown starts from now rather than
            // from the missed due time.
            AddLives(1);
            if(_livesManager.Lives < _maxLives)
            {
                _dateInTicksForNextLife = DateTime.UtcNow.Ticks + _delay;
                ObscuredPrefs.SetLong(Key, _dateInTicksForNextLife);
                ObscuredPrefs.Save();
                _livesManager.UpdateExtraLivesDelay(true, _dateInTicksForNextLife - DateTime.UtcNow.Ticks);
            }
            else
            {
                _dateInTicksForNextLife = -1;
                _livesManager.UpdateExtraLivesDelay(false, -1);
            }
            return;
        }

        _livesManager.UpdateExtraLivesDelay(true, diff);
    }

    private void AddLives(uint numberOfLivesToAdd)
    {
        var lives = (uint)_livesManager.Lives;
        // Caps the grant at the missing lives: with a maximum of 5, 3 lives and 4 requested, 2 are
        // added.
        numberOfLivesToAdd = Math.Max(Math.Min(_maxLives - lives, numberOfLivesToAdd),0u);
        _livesManager.AddLives((int)numberOfLivesToAdd);
    }

    
    private void OnLivesValueChanged(int previousNumberOfLives, int currentNumberOfLives)
    {
        // A countdown starts only when lives drop from exactly the maximum; losing a further life
        // keeps the running countdown.
        if(previousNumberOfLives == _maxLives && currentNumberOfLives <= _maxLives -1)
        {
            _dateInTicksForNextLife = DateTime.UtcNow.Ticks + _delay;
            ObscuredPrefs.SetLong(Key, _dateInTicksForNextLife);
            ObscuredPrefs.Save();
        }
    }
    private void OnDisable()
    {
        if(_livesManager == null)
        {
            return;
        }

        _livesManager.OnLivesValueChanged  -= OnLivesValueChanged;
    }
}
