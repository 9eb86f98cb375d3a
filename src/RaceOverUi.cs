/*
 * Shows the end-of-race results in stages. ShowNow hides every panel, fills the current race's
 * finishing order and the cup standings before this race, and sums the totals over all races into
 * _totalScores. The WaitAndEnable coroutine then reveals the race results and swaps the earlier
 * standings for the updated ones. Last, it shows one of two button sets, depending on whether this
 * was the cup's last race. Each row is a clone of one of the three template details, placed in the
 * template's parent, and player 1 is labelled "YOU".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

public class RaceOverUi : MonoBehaviour
{
    /// <summary>
    /// Cup points per player id, including the current race; ShowNow fills it and WaitAndEnable
    /// reads it later.
    /// </summary>
    private Dictionary<int, int> _totalScores;

    public GameObject Buttons;
    public GameObject ButtonsCupOver;

    public PlayerRaceDetails RaceDetail;
    public PlayerRaceDetails TotalDetail;
    public PlayerRaceDetails TotalDetailAll;

    public void ShowNow()
    {
        ButtonsCupOver.SetActive(false);
        Buttons.SetActive(false);
        gameObject.SetActive(true);
        // The templates stay inactive, so each clone starts inactive and is switched on once its
        // texts are set.
        TotalDetailAll.gameObject.SetActive(false);
        TotalDetail.gameObject.SetActive(false);
        RaceDetail.gameObject.SetActive(false);

        var race = GameModeController.Instance.CurrentCup.GetCurrentRace();
        var scoresBeforeRace = new Dictionary<int, int>(race.PlayerPoints.Count);
        _totalScores = new Dictionary<int, int>(race.PlayerPoints.Count);
        // Races are matched to the current one by Name. Each match gets its rows listed and is
        // left out of the before-race sums. Example: an earlier race with p1 10, p2 6 and the
        // current race with p1 4, p2 8 give before {1:10, 2:6} and totals {1:14, 2:14}.
        foreach (var rac in GameModeController.Instance.CurrentCup.Races)
        {
            var isCurrent = false;
            if (rac.Name.Equals(race.Name))
            {
                isCurrent = true;
                // Kept hidden until the coroutine reveals it after about a second.
                RaceDetail.transform.parent.gameObject.SetActive(false);
                for (var i = 0; i < rac.GoalOrder.Count; i++)
                {
                    var player = rac.GoalOrder[i];
                    var row = Instantiate(RaceDetail.gameObject, RaceDetail.transform.parent);
                    var detail = row.GetComponent<PlayerRaceDetails>();
                    detail.PlayerName.text = player == 1 ? "YOU" : ("Player " + player);
                    detail.Points.text = string.Empty + rac.PlayerPoints[player];
                    // i + 1 is the finishing place, so GoalOrder [3, 1] lists player 3 first and
                    // YOU second.
                    detail.Position.text = string.Empty + (i + 1);
                    detail.gameObject.SetActive(true);
                }
            }
            if (rac.PlayerPoints != null)
            {
                foreach (var k in rac.PlayerPoints.Keys)
                {
                    if (!isCurrent)
                    {
                        if (scoresBeforeRace.ContainsKey(k))
                        {
                            scoresBeforeRace[k] += rac.PlayerPoints[k];
                        }
                        else
                        {
                            scoresBeforeRace.Add(k, rac.PlayerPoints[k]);
                        }
                    }

                    if (_totalScores.ContainsKey(k))
                    {
                        _totalScores[k] += rac.PlayerPoints[k];
                    }
                    else
                    {
                        _totalScores.Add(k, rac.PlayerPoints[k]);
                    }
                }
            }
        }
        TotalDetail.transform.parent.gameObject.SetActive(false);
        // Ids are sorted by points, highest first, and the rank comes from the counter, so tied
        // players get consecutive ranks rather than equal ones.
        var scorers = scoresBeforeRace.OrderByDescending(c => c.Value).Select(c => c.Key).ToList();
        var counter = 1;
        foreach (var i in scorers)
        {
            Debug.Log("total points for player " + i + " = " + scoresBeforeRace[i]);
            var d = Instantiate(TotalDetail.gameObject, TotalDetail.transform.parent);
            var comp = d.GetComponent<PlayerRaceDetails>();
            comp.PlayerName.text = i == 1 ? "YOU" : ("Player " + i);
            comp.Points.text = string.Empty + scoresBeforeRace[i];
            comp.Position.text = string.Empty + counter;
            comp.gameObject.SetActive(true);
            counter++;
        }
        TotalDetail.transform.parent.gameObject.SetActive(true);
        TotalDetailAll.transform.parent.gameObject.SetActive(false);
        // The staged reveal runs over the following frames, and ShowNow returns at once.
        StartCoroutine(WaitAndEnable());
    }

    private IEnumerator WaitAndEnable()
    {
        var timer = 0.0f;
        // Each wait loop runs until the summed frame time passes its limit, so it lasts at least
        // that long. Time.deltaTime is scaled, so these waits stretch or shrink with
        // Time.timeScale.
        while (timer <= 1.0f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        RaceDetail.transform.parent.gameObject.SetActive(true);

        timer = 0;
        while (timer <= 0.5f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        // The before-race standings are hidden first; the updated totals are then built and shown
        // in their place.
        TotalDetail.transform.parent.gameObject.SetActive(false);
        timer = 0;
        while (timer <= 0.1f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        // Same ordering as in ShowNow, now with the current race's points included.
        var scorers = _totalScores.OrderByDescending(c => c.Value).Select(c => c.Key).ToList();
        var counter = 1;
        foreach (var i in scorers)
        {
            Debug.Log("total points for player " + i + " = " + _totalScores[i]);
            var d = Instantiate(TotalDetailAll.gameObject, TotalDetailAll.transform.parent);
            var comp = d.GetComponent<PlayerRaceDetails>();
            comp.PlayerName.text = i == 1 ? "YOU" : ("Player " + i);
            comp.Points.text = string.Empty + _totalScores[i];
            comp.Position.text = string.Empty + counter;
            comp.gameObject.SetActive(true);
            counter++;
        }
        TotalDetailAll.transform.parent.gameObject.SetActive(true);

        timer = 0;
        while (timer <= 0.25f)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        // The last race gets the cup-over buttons; otherwise the regular buttons are shown.
        if (GameModeController.Instance.IsLastRace())
        {
            ButtonsCupOver.SetActive(true);
        }
        else
        {
            Buttons.SetActive(true);
        }
    }
}
