/// <summary>
/// Holds one vehicle's results for a single race and turns them into a campaign save summary. Bonus
/// objectives are judged when the summary is read, so the override flags and stats must be filled
/// in before SaveSummary is read.
/// </summary>
public class RaceStats {
    private RaceEvent m_race;
    public VehicleStats m_stats;
    public float m_raceTime;
    public float m_bestLapTime;
    public int m_finishPosition;
    public int m_numLapsCompleted;
    public int m_numLapsRemaining;
    public RaceCampaignSave.AwardType m_award;
    public bool[] m_objectivesPassedOverride;

    public RaceStats( RaceEvent _race ) {
        m_race = _race;
        if ( _race.HasBonusObjectives ) {
            // One override flag per bonus objective, in the race's objective order. A flag set to
            // true marks that objective passed whatever its own check says.
            m_objectivesPassedOverride = new bool[_race.m_bonusObjectives.Length];
        }
    }

    public void Log() {
    }

    public RaceCampaignSave.VehicleRaceSummary SaveSummary {
        get {
            RaceCampaignSave.VehicleRaceSummary save = new RaceCampaignSave.VehicleRaceSummary();
            save.FinishPosition = m_finishPosition;
            save.BestLap = m_bestLapTime;
            // Total time is recorded only for a finished race. With any laps remaining the saved
            // total is 0.
            save.TotalTime = m_numLapsRemaining == 0 ? m_raceTime : 0.0f;
            if ( m_race.m_bonusObjectives != null ) {
                for ( int i = 0; i < m_race.m_bonusObjectives.Length; i++ ) {
                    BonusObjective objective = m_race.m_bonusObjectives[i];
                    // The override short-circuits the objective's own check. Otherwise the
                    // objective judges these stats itself.
                    bool passed = ( m_objectivesPassedOverride[i] ) ? true : objective.HasPassed( this );
                    save.SetBonusObjectiveCompleted( i, passed );
                }
            }
            return save;
        }
    }

    public RaceEvent Race {
        get { return m_race; }
    }
}
