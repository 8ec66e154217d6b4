/*
 * Keeps one campaign's race progress: for each tour and each of its race events, the best
 * position, best lap, best total time and bonus-task bits, plus a nuts total and a lock-override
 * flag. SetCampaign or Reload first builds empty records keyed by tour and event name, then loads
 * the hex string stored in PlayerPrefs into them, then calls UpdateSaveData. UpdateSaveData
 * recomputes points, applies unlocks and writes everything back. CloudSync reads the cloud copy of
 * the same file additively, keeping the better of each value, and turns on mirroring of later
 * saves to that file. Loading only fills records that already exist, so the records must be built
 * before any load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

[AddComponentMenu("Gameplay/Race Campaign Save")]
public class RaceCampaignSave : MonoBehaviour
{
    /// <summary>
    /// Outside coordinator for several saves. UpdateSaveData calls OnUpdateSaveData after its local
    /// pass. When a manager is set, GetTotalPointsScored supplies the points used for unlock
    /// checks, and the two query methods back TotalPointsScored and TotalPointsAvailable.
    /// </summary>
    public interface IManager
    {
        void OnUpdateSaveData(RaceCampaignSave _save);
        int GetTotalPointsScored(RaceCampaignSave _save);
        int GetTotalPointsAvailable(RaceCampaignSave _save);
    }
    
    /// <summary>
    /// CloudSync only treats Failed as a reason to keep cloud saving off. A Corrupted cloud file
    /// still lets cloud saving turn on, and the next Save then overwrites it.
    /// </summary>
    private enum LoadStatus
    {
        Failed,
        Corrupted,
        Success
    }
    
    /// <summary>
    /// Returned by UpdateUnlocks and UpdateSaveData. Race is set when at least one event goes from
    /// locked to unlocked, and Tour when a tour does.
    /// </summary>
    [Flags]
    public enum UnlockFlags
    {
        Race = 1 << 0,
        Tour = 1 << 1
    }

    /// <summary>
    /// The numeric order None &lt; Bronze &lt; Silver &lt; Gold matters: RaceTourSaveData.Award
    /// takes the minimum over its events.
    /// </summary>
    public enum AwardType
    {
        None,
        Bronze,
        Silver,
        Gold,
        Platinum
    }

    /// <summary>
    /// Result of a single race, passed to RaceEventSaveData.UpdateSave. The bonus array is created
    /// on the first Set with MaxBonusObjectives (6) entries, so Get returns false before that for
    /// any index. Because this is a struct holding an array reference, copies made after the first
    /// Set share one array.
    /// </summary>
    public struct VehicleRaceSummary
    {
        public int FinishPosition { get; set; }
        public float BestLap { get; set; }
        public float TotalTime { get; set; }
        
        private bool[] m_bonusObjectives;
        
        public void SetBonusObjectiveCompleted(int _index, bool _completed)
        {
            if(m_bonusObjectives == null)
            {
                m_bonusObjectives = new bool[RaceCampaignSave.MaxBonusObjectives];
            }
            m_bonusObjectives[_index] = _completed;
        }
        
        public bool GetBonusObjectiveCompleted(int _index)
        {
            return m_bonusObjectives != null ? m_bonusObjectives[_index] : false;
        }
    }
    
    /// <summary>
    /// Returned by RaceEventSaveData.UpdateSave to say which stats beat the stored best. The bonus
    /// flags follow the same lazy six-entry array rule as VehicleRaceSummary, and UpdateSave does
    /// not fill them.
    /// </summary>
    public class RaceStatsImproved
    {
        private bool[] m_bonusObjectives;
        
        public bool ImprovedPosition { get; set; }
        public bool ImprovedBestLap { get; set; }
        public bool ImprovedTotalTime { get; set; }
        
        public void SetBonusObjectiveImproved(int _index, bool _completed)
        {
            if(m_bonusObjectives == null)
            {
                m_bonusObjectives = new bool[RaceCampaignSave.MaxBonusObjectives];
            }
            m_bonusObjectives[_index] = _completed;
        }
        
        public bool GetBonusObjectiveImproved(int _index)
        {
            return m_bonusObjectives != null ? m_bonusObjectives[_index] : false;
        }
    }

    #region RaceEventSaveData
    
    /// <summary>
    /// Progress record for one race event. Its defaults (locked, position 100, times 100000) mean
    /// "never played". InitSaveData must run before BestPosition, Award or a total-time update,
    /// because those read m_race.
    /// </summary>
    public class RaceEventSaveData
    {
        private RaceCampaignSave m_owner;
        private RaceEvent m_race;
        /// <summary>
        /// Bitmask holding one bit per bonus task index.
        /// </summary>
        private int m_bonusTasks;
        
        private bool m_locked = true;
        private int m_bestPosition = RaceCampaignSave.MaxPosition;
        private float m_bestLapTime = RaceCampaignSave.MaxTime;
        private float m_bestTotalTime = RaceCampaignSave.MaxTime;
        private RaceCampaign.EventUnlockType m_unlockType = RaceCampaign.EventUnlockType.None;
        
        /// <summary>
        /// Shallow copy: the value fields are copied, while m_owner and m_race still point to the
        /// same objects.
        /// </summary>
        public RaceEventSaveData Clone()
        {
            return base.MemberwiseClone() as RaceEventSaveData;
        }

        /// <summary>
        /// Called again on every InitSaveData pass, which rebinds existing records to the current
        /// owner and event definition without touching their progress.
        /// </summary>
        public void InitSaveData(RaceCampaignSave _owner, RaceEvent _event)
        {
            m_owner = _owner;
            m_race = _event;
        }
        
        /// <summary>
        /// Used both for writing (Save passes a WritePropertySerialiser) and for non-additive
        /// loading (Load passes the node's ReadProperties), so each field is either written out or
        /// overwritten from the file. The property names must match the ones LoadPropertiesAdditive
        /// reads.
        /// </summary>
        public void SerialiseProperties(IPropertySerialiser _serialiser)
        {
            _serialiser.TrySerialise(c_bestPositionPropertyName, ref m_bestPosition);
            _serialiser.TrySerialise(c_bonusTasksPropertyName, ref m_bonusTasks);
            _serialiser.TrySerialise(c_bestLapTimePropertyName, ref m_bestLapTime);
            _serialiser.TrySerialise(c_bestTotalTimePropertyName, ref m_bestTotalTime);
        }
        
        /// <summary>
        /// Merges a loaded record into the current one instead of replacing it. Position and times
        /// only change through the same better-than checks a race result uses, bonus bits are ORed,
        /// and a missing property leaves its field as it was.
        /// </summary>
        public void LoadPropertiesAdditive(ReadPropertySerialiser _serialiser)
        {
            int bestPosition;
            if(_serialiser.TryRead(c_bestPositionPropertyName, out bestPosition))
            {
                TryUpdatePosition(bestPosition);
            }
            int bonusTasks;
            if(_serialiser.TryRead(c_bonusTasksPropertyName, out bonusTasks))
            {
                m_bonusTasks |= bonusTasks;
            }
            float bestLapTime;
            if(_serialiser.TryRead(c_bestLapTimePropertyName, out bestLapTime))
            {
                TryUpdateBestLapTime(bestLapTime);
            }
            float bestTotalTime;
            if(_serialiser.TryRead(c_bestTotalTimePropertyName, out bestTotalTime))
            {
                TryUpdateBestTotalTime(bestTotalTime);
            }
        }

        /// <summary>
        /// Accepts only a positive position that is strictly better. Example: stored 100 (default),
        /// result 3 gives 3 and true; a later 0 or 5 is rejected.
        /// </summary>
        private bool TryUpdatePosition(int _position)
        {
            if(_position > 0 && _position < m_bestPosition)
            {
                m_bestPosition = _position;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Same rule for lap time: zero or negative values are ignored, and only a strictly lower
        /// time is stored.
        /// </summary>
        private bool TryUpdateBestLapTime(float _bestLapTime)
        {
            if(_bestLapTime > 0.0f && _bestLapTime < m_bestLapTime)
            {
                m_bestLapTime = _bestLapTime;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Accepts only times above 0 and below MaxTimeThreshold (99999). Lower is better unless
        /// the race has InvTotalTime set, in which case higher is better. A stored value still at
        /// or above the threshold (the 100000 default) is always replaced, because no real time
        /// could otherwise beat the default in an inverse race. Example (inverse): stored 100000,
        /// result 45 is stored; then 50 replaces it, but 40 does not.
        /// </summary>
        private bool TryUpdateBestTotalTime(float _bestTotalTime)
        {
            if( _bestTotalTime > 0.0f && _bestTotalTime < MaxTimeThreshold )
            {
                bool invTime = m_race.InvTotalTime;
                
                if((_bestTotalTime < m_bestTotalTime && !invTime) || ( _bestTotalTime > m_bestTotalTime && invTime ) || m_bestTotalTime >= MaxTimeThreshold)
                {
                    m_bestTotalTime = _bestTotalTime;
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Applies one race result. All three checks run independently, so one stat can improve
        /// while the others don't. Bonus objectives in the summary are not applied here.
        /// </summary>
        public RaceStatsImproved UpdateSave(VehicleRaceSummary _summary)
        {
            return new RaceStatsImproved()
            {
                ImprovedPosition = TryUpdatePosition(_summary.FinishPosition),
                ImprovedBestLap = TryUpdateBestLapTime(_summary.BestLap),
                ImprovedTotalTime = TryUpdateBestTotalTime(_summary.TotalTime),
            };
        }
        
        /// <summary>
        /// Reads false whenever the owner's LocksDisabled is true, even if m_locked is still set.
        /// Without an owner it returns m_locked alone. Setting false also clears LockReason back to
        /// None.
        /// </summary>
        public bool Locked
        {
            get { return (m_owner == null || !m_owner.LocksDisabled) && m_locked; }
            set 
            { 
                m_locked = value;
                if(!value)
                {
                    m_unlockType = RaceCampaign.EventUnlockType.None;
                }
            }
        }
        
        /// <summary>
        /// UpdateUnlocks sets this to LockLast when the final event of a tour stays locked.
        /// </summary>
        public RaceCampaign.EventUnlockType LockReason
        {
            get { return m_unlockType; }
            set { m_unlockType = value; }
        }
        
        public float BestLapTime
        {
            get { return m_bestLapTime; }
        }
        
        public float BestTotalTime
        {
            get { return m_bestTotalTime; }
        }
        
        /// <summary>
        /// Derived through GetPosition from the race's points type, so the stored m_bestPosition
        /// only counts for Position races; time races are ranked from the stored times.
        /// </summary>
        public int BestPosition
        {
            get { return GetPosition(m_bestPosition, m_bestTotalTime, m_bestLapTime); }
        }
        
        public RaceEvent Race
        {
            get { return m_race; }
        }
        
        public int NumBonusObjectives
        {
            get 
            { 
                // Taken from the race definition; 0 when it has no bonus objectives array.
                return m_race.m_bonusObjectives != null ? m_race.m_bonusObjectives.Length : 0; 
            }
        }
        
        /// <summary>
        /// Index n tests bit n of m_bonusTasks, so index 2 tests mask 4.
        /// </summary>
        public bool GetBonusTaskComplete(int _index)
        {
            return (m_bonusTasks & (1 << (_index))) != 0;
        }
        
        /// <summary>
        /// Only ever sets bits: passing false leaves an already-completed task marked complete.
        /// </summary>
        public void SetBonusTaskComplete(int _index, bool _completed)
        {
            if(_completed)
            {
                m_bonusTasks |= (1 << (_index % 32));
            }
        }
        
        public bool AllBonusTasksComplete
        {
            get { return true; }
        }
        
        public int NumBonusObjectivesComplete
        {
            get { return 0; }
        }

        /// <summary>
        /// Maps the derived best position 1/2/3 to Gold/Silver/Bronze. Any other value, including
        /// 100 for PointsType.None races, gives None.
        /// </summary>
        public AwardType Award
        {
            get
            {
                int pos = BestPosition;
                switch(pos)
                {
                case 1: return AwardType.Gold;
                case 2: return AwardType.Silver;
                case 3: return AwardType.Bronze;
                default: return AwardType.None;
                }
            }
        }
        
        /// <summary>
        /// Chooses how the event is ranked from the race's AwardPointsType. BestLap and TotalTime
        /// rank against the m_times threshold table, and InvTotalTime ranks with higher-is-better.
        /// None returns 100, which is never an award position, and an unrecognised type falls back
        /// to the plain position.
        /// </summary>
        public int GetPosition(int _position, float _raceTime, float _bestLapTime)
        {
            switch(m_race.AwardPointsType)
            {
            default:
            case RaceEvent.PointsType.Position: return _position;
            case RaceEvent.PointsType.BestLap: return GetPositionForTime(_bestLapTime);
            case RaceEvent.PointsType.TotalTime: return GetPositionForTime(_raceTime);
            case RaceEvent.PointsType.InvTotalTime: return GetPositionForInvTime(_raceTime);
            case RaceEvent.PointsType.None: return 100;
            }
        }
        
        /// <summary>
        /// Same mapping as Award, but for any given values rather than the stored bests, e.g. to
        /// grade a fresh result before it is saved.
        /// </summary>
        public AwardType GetAwardType(int _position, float _raceTime, float _bestLapTime)
        {
            int pos = GetPosition(_position,_raceTime,_bestLapTime);
            switch(pos)
            {
            case 1: return AwardType.Gold;
            case 2: return AwardType.Silver;
            case 3: return AwardType.Bronze;
            default: return AwardType.None;
            }
        }
        
        /// <summary>
        /// The points come from the campaign's table for the derived BestPosition, so they follow
        /// the same points-type rules.
        /// </summary>
        public int PointsScored
        {
            get
            {
                return RaceCampaign.GetPointsForPosition(BestPosition);
            }
        }

        /// <summary>
        /// 1st gives 100, 2nd 66, 3rd 33, anything else 0; RaceTourSaveData averages these values.
        /// </summary>
        public float PercentageComplete
        {
            get
            {
                switch(BestPosition)
                {
                case 1: return 100.0f;
                case 2: return 66.0f;
                case 3: return 33.0f;
                default: return 0.0f;
                }
            }
        }
        
        /// <summary>
        /// True once a real total time (below 99999) has been stored; the 100000 default means
        /// never played.
        /// </summary>
        public bool Played
        {
            get
            {
                return m_bestTotalTime < MaxTimeThreshold;
            }
        }

        /// <summary>
        /// Treats m_times as ascending thresholds and returns the first slot whose limit the time
        /// does not exceed. Example: times {60,70,80}, time 65 gives 2, time 90 gives 4 (Length+1).
        /// The 100000 default also lands at Length+1 unless a threshold is that large.
        /// </summary>
        private int GetPositionForTime(float _time)
        {
            for(int i = 0; i < m_race.m_times.Length; ++i)
            {
                if(_time <= m_race.m_times[i])
                    return i + 1;
            }
            return m_race.m_times.Length + 1;
        }
        
        /// <summary>
        /// Higher-is-better ranking against descending thresholds. Example: {80,70,60}, time 75
        /// gives 2. Times at or above MaxTimeThreshold (never played) skip the loop and get
        /// Length+1.
        /// </summary>
        private int GetPositionForInvTime(float _time)
        {
            if(_time < MaxTimeThreshold)
            {
                for(int i = 0; i < m_race.m_times.Length; ++i)
                {
                    if(_time >= m_race.m_times[i])
                        return i + 1;
                }
            }
            return m_race.m_times.Length + 1;
        }
    }
    
    #endregion
    
    #region RaceTourSaveData
    
    /// <summary>
    /// Progress for one tour: its own lock state plus one RaceEventSaveData per event, keyed by
    /// event name.
    /// </summary>
    public class RaceTourSaveData
    {
        private RaceTour m_raceTour;
        private MapList<string, RaceEventSaveData> m_raceSaves;
        private RaceCampaignSave m_owner;
        private bool m_locked = true;
        
        /// <summary>
        /// Set by UpdateUnlocks when the tour goes from locked to unlocked. SetCampaign, Reload and
        /// UpdateSaveDataManaged(true) clear it.
        /// </summary>
        public bool NewUnlock { get; set; }
        /// <summary>
        /// A cached value; it only changes when UpdatePointsScored runs.
        /// </summary>
        public int PointsScored { get; private set; }
        /// <summary>
        /// Counts 3 per event whose points type isn't None, and 0 while the tour is locked.
        /// Example: an unlocked tour with four events, one of them None, gives 9.
        /// </summary>
        public int PointsAvailable
        {
            get
            {
                int avail = 0;
                if(!Locked)
                {
                    foreach(RaceEvent race in m_raceTour.m_races)
                    {
                        if(race.AwardPointsType != RaceEvent.PointsType.None)
                        {
                            avail += 3;
                        }
                    }
                }
                return avail;
            }
        }

        /// <summary>
        /// Deep-copies the event map, so changing the copy's event records leaves the original
        /// untouched, while the tour and owner are shared. NewUnlock and PointsScored are not
        /// copied, so the copy starts with false and 0.
        /// </summary>
        public RaceTourSaveData Clone()
        {
            RaceTourSaveData copy = new RaceTourSaveData();
            copy.m_raceTour = m_raceTour;
            copy.m_locked = m_locked;
            copy.m_owner = m_owner;
            copy.m_raceSaves = new MapList<string, RaceEventSaveData>(m_raceSaves.Count);
            foreach(var entry in m_raceSaves)
            {
                copy.m_raceSaves.Add(entry.Key, entry.Value.Clone());
            }
            return copy;
        }

        /// <summary>
        /// Looked up by event name; returns null for an event this tour never registered.
        /// </summary>
        public RaceEventSaveData GetSaveData(RaceEvent _event)
        {
            RaceEventSaveData saveData = null;
            m_raceSaves.TryGetValue(_event.name, out saveData);
            return saveData;
        }
        
        /// <summary>
        /// Safe to call again: existing records are reused by name, missing ones are added, and
        /// every record for a current race is rebound to this owner and race. Records for names the
        /// tour no longer has stay in the map.
        /// </summary>
        public void InitSaveData(RaceCampaignSave _owner, RaceTour _tour)
        {
            m_raceTour = _tour;
            m_owner = _owner;
            
            if(m_raceSaves == null)
            {
                m_raceSaves = new MapList<string, RaceEventSaveData>(_tour.m_races.Length);
            }
            
            foreach(var race in _tour.m_races)
            {
                RaceEventSaveData saveData = null;
                if(!m_raceSaves.TryGetValue(race.name, out saveData))
                {
                    saveData = new RaceEventSaveData();
                    m_raceSaves.Add(race.name, saveData);
                }
                
                saveData.InitSaveData(_owner, race);
            }
        }
        
        /// <summary>
        /// Writes one RaceData node per event, holding the Name plus that event's four properties.
        /// The caller must already have opened this tour's node.
        /// </summary>
        public void Save(SerialiseNodeWriter _nodeWriter)
        {
            foreach(var entry in m_raceSaves)
            {
                _nodeWriter.BeginNode(c_raceDataTagName);
                WritePropertySerialiser pw;
                _nodeWriter.BeginProperties(out pw);
                pw.TryWrite(c_namePropertyName, entry.Key);
                
                entry.Value.SerialiseProperties(pw);
                
                _nodeWriter.EndProperties();
                _nodeWriter.EndNode();
            }
        }
        
        /// <summary>
        /// Matches RaceData nodes to events by their Name property, and names not in this tour are
        /// silently skipped. Additive mode merges through LoadPropertiesAdditive; otherwise
        /// SerialiseProperties overwrites each field found in the file.
        /// </summary>
        public void Load(SerialiseNode _node, bool _additive)
        {
            foreach(var raceNode in _node.Children)
            {
                if(raceNode.Tag == RaceCampaignSave.c_raceDataTagName)
                {
                    string name = raceNode.Properties[RaceCampaignSave.c_namePropertyName];
                    RaceEventSaveData raceData;
                    if(m_raceSaves.TryGetValue(name, out raceData))
                    {
                        if(_additive)
                        {
                            raceData.LoadPropertiesAdditive(raceNode.ReadProperties);
                        }
                        else
                        {
                            raceData.SerialiseProperties(raceNode.ReadProperties);
                        }
                    }
                }
                else
                {
                    Debug.LogError(string.Format("RCSave: Unknown tag '{0}'", raceNode.Tag));
                }
            }
        }

        /// <summary>
        /// Sums every event's points, whether or not the tour or event is locked.
        /// </summary>
        public void UpdatePointsScored()
        {
            int totalScore = 0;
            foreach(var entry in m_raceSaves)
            {
                var race = entry.Value;
                totalScore += race.PointsScored;
            }
            PointsScored = totalScore;
        }
        
        /// <summary>
        /// Does nothing until the total reaches the tour's m_pointsToUnlock. It then unlocks the
        /// tour and opens events according to the unlock type. With None, or a tour of one event,
        /// every event opens. With LockLast, every event except the last opens, and the last opens
        /// only when the worst derived best position among the others is 3 or better. Any other
        /// unlock type opens the tour alone. Nothing here ever locks again.
        /// </summary>
        public UnlockFlags UpdateUnlocks(int _totalPoints, RaceCampaign.EventUnlockType _unlockType)
        {
            UnlockFlags unlocks = 0;
            
            // Check points for unlocking
            if(_totalPoints >= m_raceTour.m_pointsToUnlock)
            {
                if(Locked)
                {
                    unlocks |= UnlockFlags.Tour;
                    NewUnlock = true;
                }
                m_locked = false;
                
                // Check if all events unlocked (or if only one race event)
                if(_unlockType == RaceCampaign.EventUnlockType.None || m_raceTour.m_races.Length == 1)
                {
                    foreach(var entry in m_raceSaves)
                    {
                        var race = entry.Value;
                        if(race.Locked)
                        {
                            unlocks |= UnlockFlags.Race;
                        }
                        race.Locked = false;
                    }
                }
                // Check if last event is unlocked
                else if(_unlockType == RaceCampaign.EventUnlockType.LockLast)
                {
                    int maxPosition = 0;
                    
                    for(int i = 0; i < m_raceTour.m_races.Length - 1; ++i)
                    {
                        // Relies on InitSaveData having registered every race of the tour; an
                        // unregistered race would make saveData null here.
                        var saveData = GetSaveData(m_raceTour.m_races[i]);
                        if(saveData.Locked)
                        {
                            unlocks |= UnlockFlags.Race;
                        }
                        saveData.Locked = false;
                        maxPosition = System.Math.Max(maxPosition, saveData.BestPosition);
                    }
                    
                    var lastSaveData = GetSaveData(m_raceTour.m_races[m_raceTour.m_races.Length-1]);
                    // Example: earlier bests 1, 3, 2 give a max of 3, so the last event opens.
                    // Bests 1 and 4 give 4, so it stays locked and records LockLast as the reason.
                    if(maxPosition <= 3)
                    {
                        if(lastSaveData.Locked)
                        {
                            unlocks |= UnlockFlags.Race;
                        }
                        lastSaveData.Locked = false;
                    }
                    else
                    {
                        lastSaveData.LockReason = _unlockType;
                    }
                }
            }
            
            return unlocks;
        }
        
        public RaceTour Tour
        {
            get { return m_raceTour; }
        }

        /// <summary>
        /// Same override rule as the event lock: the owner's LocksDisabled makes every tour read as
        /// unlocked.
        /// </summary>
        public bool Locked
        {
            get 
            {
                return (m_owner == null || !m_owner.LocksDisabled) && m_locked;
            }
        }
        
        public AwardType Award
        {
            get
            {
                // Starting at Gold means a tour with no events reports Gold, and any single event
                // without an award drags the result to None.
                AwardType result = AwardType.Gold;
                
                foreach(var entry in m_raceSaves)
                {
                    // NOTE: Currently underlying value for AwardType gives us the
                    // correct order for comparison, if order is changed then need
                    // to fix this.
                    var race = entry.Value;
                    result = (AwardType)System.Math.Min((int)result, (int)race.Award);
                }
                
                return result;
            }
        }

        public float PercentageComplete
        {
            get
            {
                // Averages the event percentages. Example: 100, 33 and 0 give about 44.3.
                float sum = 0.0f;

                foreach(var entry in m_raceSaves)
                {
                    var rd = entry.Value;
                    sum += rd.PercentageComplete;
                }
                
                return sum / m_raceSaves.Count;
            }
        }
        
        public bool Played
        {
            get
            {
                // True as soon as any event has a real total time.
                foreach(var entry in m_raceSaves)
                {
                    var rd = entry.Value;
                    if(rd.Played)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
    
    #endregion
    
    /// <summary>
    /// Default best position for an event that has never been ranked.
    /// </summary>
    public static int MaxPosition
    {
        get { return 100; }
    }
    
    /// <summary>
    /// Default for both stored times, meaning "no time set".
    /// </summary>
    public static float MaxTime
    {
        get { return 100000.0f; }
    }
    
    /// <summary>
    /// 99999: any time at or above this counts as unset, which leaves a margin below the 100000
    /// default.
    /// </summary>
    public static float MaxTimeThreshold
    {
        get { return MaxTime-1.0f; }
    }
    
    /// <summary>
    /// Size of the lazily created bonus arrays in VehicleRaceSummary and RaceStatsImproved.
    /// </summary>
    public static int MaxBonusObjectives { get { return 6; } }
    
    #region SaveFileBinaryFormat
    
    #region SaveHeader
    
    /// <summary>
    /// Start of every save stream: a four-character tag, the version number, then a sentinel. The
    /// same Serialise call writes the header in Save and reads it in Load; a failed read makes Load
    /// report Corrupted.
    /// </summary>
    struct SaveHeader
    {
        private static readonly byte[] s_fourCC = CoreUtils.MakeFourCC("RCSV");

        private int m_saveVersion;

        public SaveHeader(int _saveVersion)
        {
            m_saveVersion = _saveVersion;
        }
        
        public bool Serialise(ISerialiser _serialiser)
        {
            if (!_serialiser.FourCC(s_fourCC))
            {
                return false;
            }

            _serialiser.Serialise(ref m_saveVersion);

            return _serialiser.Sentinal();
        }
        
        public int SaveVersion { get { return m_saveVersion; } }
    }
    
    #endregion

    #endregion
    
    /// <summary>
    /// These tag and property names are the keys stored in existing save data, so renaming any of
    /// them stops older saves from loading that value.
    /// </summary>
    private const string c_saveDataTagName = "SaveData";
    
    private const string c_tourDataTagName = "TourData";
    
    private const string c_raceDataTagName = "RaceData";
    
    private const string c_namePropertyName = "Name";
    
    private const string c_totalNutsPropertyName = "TotalNuts";
    
    private const string c_disabledLocksPropertyName = "DisableLocks";
    
    private const string c_bestPositionPropertyName = "BestPosition";
    
    private const string c_bonusTasksPropertyName = "BonusTasks";
    
    private const string c_bestLapTimePropertyName = "BestLapTime";
    
    private const string c_bestTotalTimePropertyName = "BestTotalTime";
    
    /// <summary>
    /// Load rejects any other version as Failed rather than Corrupted.
    /// </summary>
    private const int c_saveVersion = 1;
    
    private RaceCampaign m_campaign;
    private IManager m_manager;
    private string m_savedGameFilename;
    /// <summary>
    /// Tour records keyed by tour name; null until InitSaveData runs, so lookups need SetCampaign
    /// first.
    /// </summary>
    private MapList<string, RaceTourSaveData> m_tourSaves;
    private long m_totalNuts;
    /// <summary>
    /// Written to the file by Save, but only a non-additive load restores it; a cloud merge never
    /// changes it.
    /// </summary>
    private bool m_disableLocks;
    /// <summary>
    /// Starts false and gates writing the cloud copy in Save. CloudSync turns it on, and
    /// OnDocumentStoreUpdated turns it off again.
    /// </summary>
    private bool m_canSaveToCloud;
    /// <summary>
    /// Static, so DisableAllLocks affects every instance at once.
    /// </summary>
    private static bool s_ignoreLocks = false;
    
    // ------------------------------------------------------------------------
    private void Awake()
    {
        // Listens for cloud document changes so a newer, not-yet-downloaded cloud copy can stop
        // cloud writes.
        iCloudManager.documentStoreUpdatedEvent += OnDocumentStoreUpdated;
    }
    
    // ------------------------------------------------------------------------
    private void OnDestroy()
    {
        // Unsubscribes so the event no longer calls into a destroyed component.
        iCloudManager.documentStoreUpdatedEvent -= OnDocumentStoreUpdated;
    }
    
    // ------------------------------------------------------------------------
    private void OnDocumentStoreUpdated(List<iCloudManager.iCloudDocument> _documents)
    {
        // Only documents that are not downloaded yet and share this campaign's filename turn cloud
        // saving off; a later CloudSync call can turn it on again.
        for(int i = 0; i < _documents.Count; ++i)
        {
            if(!_documents[i].isDownloaded)
            {
                if(_documents[i].filename == m_savedGameFilename)
                {
                    Debug.Log(string.Format("RCSave: Document updated in cloud, cloud saving disabled {0}", m_savedGameFilename));
                    // Downloaded document may be corrupted, or outdated, so prevent
                    // overwriting with the current progress.
                    m_canSaveToCloud = false;
                }
            }
        }
    }
    
    // ------------------------------------------------------------------------
    private void Load()
    {
        // Empty means there is no save, which is also what DeleteSaveForCampaign writes. Example:
        // "000A1B" has even length and format 00, so data = {0x0A, 0x1B}. Data length is Length/2
        // - 1, and pair i is read at character (1+i)*2.
        string progress = PlayerPrefs.GetString("Save_"+m_savedGameFilename);
        if(progress != string.Empty)
        {
            // First hex byte is the format, the following hex bytes are the data.
            // Only the uncompressed format (00) is supported.
            
            if(progress.Length % 2 != 0)
            {
                // Corrupt string?
                return;
            }
    
            byte format = byte.Parse(progress.Substring(0,2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            byte[] data = null;
            if(format == 0)
            {
                int index = 1;
                data = new byte[progress.Length/2 - index];
                for(int i = 0; i < data.Length; ++i)
                {
                    string hbyte = progress.Substring((index+i)*2,2);
                    data[i] = byte.Parse(hbyte,NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                return;
            }
            
            using(var ms = new MemoryStream())
            {
                ms.Write(data,0,data.Length);
                ms.Position = 0;
                // A non-additive load overwrites fields present in the stored data; the returned
                // status is not used.
                LoadStatus status = Load(ms, false);
            }
        }
    }
    
    // ------------------------------------------------------------------------
    public void CloudSync()
    {
        // Without a document store or a campaign there is no cloud file or record set to merge
        // into.
        if(!CloudUtils.DocumentStoreAvailable)
        {
            return;
        }
        if(m_campaign == null)
        {
            return;
        }
        
        // Once a merge has enabled cloud saving, repeat calls do nothing until
        // OnDocumentStoreUpdated turns it off again.
        if(m_canSaveToCloud)
        {
            return;
        }
        
        // Remove unexpected documents that may have been created in the 
        // dynamic cloud directory.
        CloudUtils.DeleteUnmanagedCloudFile(m_savedGameFilename);
        
        string cloudFilePath = CloudUtils.CloudFilePath(m_savedGameFilename);
        
        // If the cloud file is absent, inCloud stays false and cloud saving is turned on. If it is
        // present but not downloaded yet, loadStatus stays Failed and cloud saving stays off.
        bool inCloud = false;
        bool downloaded = false;
        
        LoadStatus loadStatus = LoadStatus.Failed;
        if(File.Exists(cloudFilePath))
        {
            inCloud = iCloudBinding.isFileInCloud(m_savedGameFilename);
            downloaded = iCloudBinding.isFileDownloaded(m_savedGameFilename);
            
            if(inCloud && downloaded)
            {
                loadStatus = Load(cloudFilePath, true);
            }
        }
        
        // Cloud saves are disabled if the cloud file is in the store and is:
        // - not downloaded
        // or
        // - failed to load
        m_canSaveToCloud = !inCloud || loadStatus != LoadStatus.Failed;
        
        if(m_canSaveToCloud)
        {
            Debug.Log("RCSave: Cloud saving is enabled");
            // Merge the data from the cloud with local progress
            // NOTE: Normally UpdateSaveData is not enough to get the comparison
            // between progress in a level (Position, BestLap, TotalTime, ...)
            // but neither iCloud or this is that important to care about that.
            UpdateSaveData();
        }
        else
        {
            Debug.Log("RCSave: Cloud saving is disabled");
        }
    }
    
    // ------------------------------------------------------------------------
    private LoadStatus Load(string _path, bool _additive)
    {
        // FileMode.Open throws when the file is missing, so callers check File.Exists first.
        using(FileStream file = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            return Load(file, _additive);
        }
    }
    
    // ------------------------------------------------------------------------
    private LoadStatus Load(Stream _stream, bool _additive)
    {
        using(ReadSerialiser serialiser = new ReadSerialiser(_stream))
        {
            if(!serialiser.IsValid())
            {
                Debug.Log("RCSave: Unable to read file");
                return LoadStatus.Failed;
            }
            
            try
            {
                var header = new SaveHeader();
                if(!header.Serialise(serialiser))
                {
                    Debug.LogError("RCSave: Bad header");
                    return LoadStatus.Corrupted;
                }
                
                // A wrong version returns Failed while a bad tag returns Corrupted; CloudSync
                // blocks cloud saving only for Failed.
                if(header.SaveVersion != c_saveVersion)
                {
                    Debug.LogError("RCSave: Invalid save version");
                    return LoadStatus.Failed;
                }
                
                SerialiseNode root;
                if(!SerialiseNode.ReadGraph(serialiser,out root))
                {
                    Debug.LogError("RCSave: Unable to load data");
                    return LoadStatus.Corrupted;
                }
                
                if(!serialiser.EndOfSerialise())
                {
                    Debug.LogError("RCSave: Failed to end load");
                    return LoadStatus.Corrupted;
                }
                
                var pr = root.ReadProperties;
                long totalNuts;
                if(pr.TryRead(c_totalNutsPropertyName, out totalNuts))
                {
                    if(_additive)
                    {
                        m_totalNuts = System.Math.Max(m_totalNuts, totalNuts);
                    }
                    else
                    {
                        m_totalNuts = totalNuts;
                    }
                }
                
                bool disableLocks;
                if(pr.TryRead(c_disabledLocksPropertyName, out disableLocks))
                {
                    if(!_additive)
                        m_disableLocks = disableLocks;
                }
                
                foreach(var childNode in root.Children)
                {
                    if(childNode.Tag == c_tourDataTagName)
                    {
                        string name = childNode.Properties[c_namePropertyName];
                        RaceTourSaveData tourData;
                        if(m_tourSaves.TryGetValue(name, out tourData))
                        {
                            tourData.Load(childNode,_additive);
                        }
                    }
                    else
                    {
                        Debug.LogError(string.Format("RCSave: Unknown tag '{0}'", childNode.Tag));
                    }
                }
                
                Debug.Log("RCSave: Finished loading");
            }
            catch(System.Exception e)
            {
                Debug.LogError(e.ToString());
                return LoadStatus.Failed;
            }
        }
        
        return LoadStatus.Success;
    }

    // ------------------------------------------------------------------------
    private void Save()
    {
        // Serialises to memory first so the same bytes can go to PlayerPrefs as hex and to the
        // cloud file as raw bytes. The cloud file has no format prefix, because the stream Load
        // reads it directly. Example: bytes {0x0A, 0x1B} become "0A-1B", then "000A1B".
        using(var mem = new MemoryStream())
        {
            Save(mem);
            
            byte[] buf = mem.ToArray();
            // BitConverter writes "AB-CD" style text, so the dashes are stripped to give
            // plain pairs.
            string res = "00" + BitConverter.ToString(buf);
            res = res.Replace("-", string.Empty);
            PlayerPrefs.SetString("Save_"+m_savedGameFilename, res);
            PlayerPrefs.Save();
            
            // Once CloudSync has merged the cloud copy, the cloud document follows the local save.
            if(m_canSaveToCloud && CloudUtils.DocumentStoreAvailable)
            {
                File.WriteAllBytes(CloudUtils.CloudFilePath(m_savedGameFilename), buf);
            }
        }
    }
    
    // ------------------------------------------------------------------------
    private void Save(Stream _stream)
    {
        using(var serialiser = new WriteSerialiser(_stream))
        {
            if(!serialiser.IsValid())
            {
                Debug.Log("RCSave: Unable to write file");
                return;
            }
            
            try
            {
                var header = new SaveHeader(c_saveVersion);
                if(!header.Serialise(serialiser))
                {
                    Debug.LogError("RCSave: Bad header");
                    return;
                }
                
                var nodeWriter = new SerialiseNodeWriter(serialiser);
                
                if(!nodeWriter.BeginGraph())
                {
                    Debug.LogError("RCSave: Failed to begin save data");
                    return;
                }
                
                nodeWriter.BeginNode(c_saveDataTagName);
                WritePropertySerialiser pw;
                nodeWriter.BeginProperties(out pw);
                pw.TryWrite(c_totalNutsPropertyName, m_totalNuts);
                pw.TryWrite(c_disabledLocksPropertyName, m_disableLocks);
                nodeWriter.EndProperties();
                
                foreach(var entry in m_tourSaves)
                {
                    nodeWriter.BeginNode(c_tourDataTagName);
                    nodeWriter.BeginProperties(out pw);
                    pw.TryWrite(c_namePropertyName, entry.Key);
                    nodeWriter.EndProperties();
                    
                    entry.Value.Save(nodeWriter);
                    
                    nodeWriter.EndNode();
                }
                nodeWriter.EndNode();
                
                if(!nodeWriter.EndGraph())
                {
                    Debug.LogError("RCSave: Failed to end save data");
                    return;
                }
                
                if(!serialiser.EndOfSerialise())
                {
                    Debug.LogError("RCSave: Failed to end save");
                    return;
                }
                
                Debug.Log("RCSave: Finished saving");
            }
            catch(System.Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }
    
    // ------------------------------------------------------------------------
    public static void StartCloudDownloadForCampaign(RaceCampaign _campaign)
    {
        if(CloudUtils.DocumentStoreAvailable)
        {
            string savedGameFilename = CalculateSavedGameFilename(_campaign);
            Debug.Log(string.Format("RCSave: Starting campaign download {0}", savedGameFilename));
            CloudUtils.StartDownload(savedGameFilename);
        }
    }
    
    // ------------------------------------------------------------------------
    public static void DeleteSaveForCampaign(RaceCampaign _campaign, GameManager _gameManager)
    {
        string savedGameFilename = CalculateSavedGameFilename(_campaign);
        Debug.Log(string.Format("RCSave: Deleting save {0}", savedGameFilename));
        PlayerPrefs.SetString("Save_"+savedGameFilename, string.Empty);
        PlayerPrefs.Save();
        // The cloud document goes too, so that CloudSync merges no old progress back.
        if(CloudUtils.DocumentStoreAvailable)
        {
            File.Delete(CloudUtils.CloudFilePath(savedGameFilename));
        }
        
        // If the game manager that owns the SaveManager is active then ask the 
        // manager to reload the data for this campaign.
        if(_gameManager != null)
        {
            var saveManager = _gameManager.SaveManager;
            if(saveManager != null)
            {
                var save = saveManager.GetSave(_campaign);
                if(save != null)
                {
                    save.Reload();
                }
            }
        }
    }
    
    // ------------------------------------------------------------------------
    private static string CalculateSavedGameFilename(RaceCampaign _campaign)
    {
        // The filename comes only from the campaign name, so two campaigns with the same name
        // share one save.
        return string.Format("{0}.rcsv", _campaign.name);
    }
    
    // ------------------------------------------------------------------------
    public static void DisableAllLocks()
    {
        s_ignoreLocks = true;
    }
    
    // ------------------------------------------------------------------------
    public bool LocksDisabled
    {
        // The value set here is still written to the file on the next UpdateSaveData, because Save
        // writes m_disableLocks.
        get { return s_ignoreLocks || m_disableLocks; }
        set 
        { 
            // Do not save here as 'DisableLocks' is just a temporary setting.
            m_disableLocks = value;
        }
    }
    
    // ------------------------------------------------------------------------
    public void SetCampaign(RaceCampaign _campaign, IManager _manager)
    {
        SetCampaign(_campaign, _manager, true);
    }
    
    /// <summary>
    /// The order matters: the filename must exist before Load, and the records must exist before
    /// Load so loaded nodes have entries to fill. Clearing m_tourSaves drops the previous
    /// campaign's records. NewUnlock is cleared because fresh records start locked, so the unlock
    /// pass after loading flags tours that were already open as new.
    /// </summary>
    public void SetCampaign(RaceCampaign _campaign, IManager _manager, bool _clearNewUnlocks)
    {
        m_campaign = _campaign;
        m_tourSaves = null;
        m_manager = _manager;
        m_savedGameFilename = CalculateSavedGameFilename (m_campaign);
        Debug.Log ("Game saved in: " + m_savedGameFilename);
        InitSaveData();
        Load();
        UpdateSaveData();
        
        if(_clearNewUnlocks)
        {
            // Ensure no new unlocks are seen if showing menu
            foreach(var save in m_tourSaves)
            {
                var tourSave = save.Value;
                tourSave.NewUnlock = false;
            }
        }
    }
    
    /// <summary>
    /// Same sequence as SetCampaign for the current campaign and manager, and it always clears
    /// NewUnlock; SetCampaign must have run first.
    /// </summary>
    public void Reload()
    {
        m_tourSaves = null;
        InitSaveData();
        Load();
        UpdateSaveData();
        
        bool clearNewUnlocks = true;
        
        if(clearNewUnlocks)
        {
            // Ensure no new unlocks are seen if showing menu
            foreach(var save in m_tourSaves)
            {
                var tourSave = save.Value;
                tourSave.NewUnlock = false;
            }
        }
    }
    
    /// <summary>
    /// Mirrors the tour-level InitSaveData one level up: records are reused by tour name, missing
    /// ones are added, and each is rebound to this save.
    /// </summary>
    private void InitSaveData()
    {
        if(m_tourSaves == null)
        {
            m_tourSaves = new MapList<string, RaceTourSaveData>(m_campaign.m_tours.Length);
        }
        
        foreach(var tour in m_campaign.m_tours)
        {
            RaceTourSaveData saveData = null;
            if(!m_tourSaves.TryGetValue(tour.name, out saveData))
            {
                saveData = new RaceTourSaveData();
                m_tourSaves.Add(tour.name, saveData);
            }
            
            saveData.InitSaveData(this, tour);
        }
    }
    
    // ------------------------------------------------------------------------
    public UnlockFlags UpdateSaveData()
    {
        // UpdateSaveDataManaged has already saved by the time the manager is notified.
        var flags = UpdateSaveDataManaged(false);
        
        // Callback after the local update so that the save manager
        // can update points and locking of tours
        if(m_manager != null)
        {
            m_manager.OnUpdateSaveData(this);
        }
        
        return flags;
    }
    
    // ------------------------------------------------------------------------
    public UnlockFlags UpdateSaveDataManaged(bool _clearNewUnlocks)
    {
        UnlockFlags flags = 0;
        
        int points = 0;
        int pointsAvailable = 0;
        foreach(var save in m_tourSaves)
        {
            var tourSave = save.Value;
            tourSave.UpdatePointsScored();
            points += tourSave.PointsScored;
        }
        
        PointsScored = points;
        
        // If there is a master save data source use that
        // otherwise just use the data local to this save
        points = m_manager != null ? m_manager.GetTotalPointsScored(this) : points;
        
        foreach(var save in m_tourSaves)
        {
            var tourSave = save.Value;
            flags |= tourSave.UpdateUnlocks(points,m_campaign.m_eventUnlockType);
            pointsAvailable += tourSave.PointsAvailable;
        }
        
        PointsAvailable = pointsAvailable;
        
        Save();
        
        if(_clearNewUnlocks)
        {
            // Ensure no new unlocks are seen if showing menu
            foreach(var save in m_tourSaves)
            {
                var tourSave = save.Value;
                tourSave.NewUnlock = false;
            }
        }
        
        return flags;
    }

    #region Public accessors    
    // ------------------------------------------------------------------------
    public RaceEventSaveData GetSaveData(RaceTour _tour, RaceEvent _event)
    {
        var tourSaveData = GetSaveData(_tour);
        if(tourSaveData != null)
        {
            return tourSaveData.GetSaveData(_event);
        }
        return null;
    }
    
    // ------------------------------------------------------------------------
    public RaceTourSaveData GetSaveData(RaceTour _tour)
    {
        RaceTourSaveData saveData = null;
        m_tourSaves.TryGetValue(_tour.name, out saveData);
        return saveData;
    }
    
    // ------------------------------------------------------------------------
    public RaceTour GetHighestUnlockedTour()
    {
        // Walks the tours in campaign order and stops at the first locked one, so an unlocked tour
        // after a locked one is never returned. The result is null when the first tour is locked.
        RaceTour highestUnlocked = null;
        
        foreach(var tour in m_campaign.m_tours)
        {
            if (GetSaveData(tour).Locked)
            {
                break;
            }
            highestUnlocked = tour;
        }

        return highestUnlocked;
    }
    
    // ------------------------------------------------------------------------
    
    public bool UpdateTotalNuts(long _numNuts)
    {
        // Zero or negative amounts are rejected. The total is not saved here; it is written on the
        // next UpdateSaveData.
        if (_numNuts <= 0)
            return false;
            
        m_totalNuts = m_totalNuts + _numNuts;
        return true;
    }
    
    public long TotalNuts { get { return m_totalNuts; } }
    
    /// <summary>
    /// With a manager, the totals come from it rather than from this campaign's own sums.
    /// </summary>
    public int TotalPointsScored { get { return m_manager != null ? m_manager.GetTotalPointsScored(this) : PointsScored; } }
    
    public int TotalPointsAvailable { get { return m_manager != null ? m_manager.GetTotalPointsAvailable(this) : PointsAvailable; } }
    
    // ------------------------------------------------------------------------
    public int PointsScored { get; private set; }
    /// <summary>
    /// Both values are set only by UpdateSaveDataManaged and cover this campaign alone.
    /// </summary>
    public int PointsAvailable { get; private set; }
    
    // ------------------------------------------------------------------------
    public RaceCampaign Campaign { get { return m_campaign; } }
    
    // ------------------------------------------------------------------------
    public bool ContributesTotalNuts
    {
        // True only for single-player campaigns.
        get { return Campaign.m_type == RaceCampaign.Type.SinglePlayer; }
    }

    #endregion
}
