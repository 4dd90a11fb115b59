using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is a struct, so it must be changed in place through its field; changes made to a copy are
/// lost.
/// </summary>
public struct PvpUserInfoEnt
{
    public Sprite icon;
    public string name;
    public int driftScore;
    public int comboScore;
    public int toSoonScore;
    public int toLateScore;
    public int missScore;
    private int beginDrift;
    private bool drifting;
    /// <summary>
    /// Penalties are negative, so the total is clamped at 0.
    /// </summary>
    public int totalScore
    {
        get
        {
            var score = driftScore + comboScore + toSoonScore + toLateScore + missScore;
            if (score < 0)
                score = 0;
            return score;
        }
    }

    public void Reset()
    {
        driftScore = 0;
        comboScore = 0;
        toSoonScore = 0;
        toLateScore = 0;
        missScore = 0;
        drifting = false;
        beginDrift = 0;
    }

    public void BeginDrift()
    {
        beginDrift = driftScore;
        drifting = true;
    }

    /// <summary>
    /// The score is added to the driftScore saved at BeginDrift, so repeated calls replace one
    /// another rather than adding up. Calls outside a drift are ignored.
    /// </summary>
    public void Drift(int score)
    {
        if (drifting)
        {
            driftScore = beginDrift + score;
        }
    }

    public void EndDrift(int score)
    {
        Drift(score);
        beginDrift = 0;
        drifting = false;
    }

    public void Combo()
    {
        comboScore += 10;
    }

    public void ToSoon()
    {
        toSoonScore -= 3;
    }

    public void ToLate()
    {
        toLateScore -= 3;
    }

    public void Miss()
    {
        missScore -= 5;
    }
}

public class PvpUserInfo
{
    public PvpUserInfoEnt me;
    public PvpUserInfoEnt other;

    public void Reset()
    {
        me.Reset();
        other.Reset();
    }

    public bool IsMeWin()
    {
        return (me.totalScore > other.totalScore);
    }

    /// <summary>
    /// Breaks a tie by taking one drift point from the opponent if they have any and a total above
    /// zero, otherwise giving the player drift points until their total is one higher, past any
    /// clamp at zero. This makes IsMeWin true whenever the totals are tied.
    /// </summary>
    public void DontHitTie()
    {
        if(me.totalScore == other.totalScore)
        {
            if(other.driftScore > 0 && other.totalScore > 0)
            {
                other.driftScore--;
            }
            else
            {
                while (me.totalScore <= other.totalScore)
                {
                    me.driftScore++;
                }
            }
        }
    }
}
