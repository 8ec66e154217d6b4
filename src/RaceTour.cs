/*
 * An asset that describes a tour: its ordered races, the points needed to unlock it, its major and
 * minor numbers, its type and its achievements. It builds localised text for the tour and its
 * races. The asset's own name forms the string key for the tour's display name.
 */
using System;
using static Localisation;

using UnityEngine;

[Serializable]
public class RaceTour : ScriptableObject {
    public RaceEvent[] m_races = new RaceEvent[0];
    public int m_pointsToUnlock;
    public int m_major;
    public int m_minor;
    public Type m_type;
    public AchievementInfo m_allCompleteAchievement;
    public AchievementInfo m_allMasteredAchievement;

    public enum Type {
        Standard,
        Tutorial
    }

    public string DisplayRaceName( RaceEvent _race ) {
        // Races are matched by reference. The number shown is the one-based position in m_races,
        // and a race not in the tour gets just the tour name.
        for ( int i = 0; i < m_races.Length; i++ ) {
            if ( m_races[i] == _race ) {
                string name = string.Format( Strings.GetString( "ID_TourRaceName" ), i + 1 );
                return string.Format( "{0} - {1}", DisplayName, name );
            }
        }

        return DisplayName;
    }

    public string DisplayName {
        get {
            return Strings.GetString( "ID_TOUR_" + name );
        }
    }

    public string GetFullDescription( bool _locked ) {
        string text;
        if ( _locked ) {
            text = string.Empty;
        } else {
            // For major 2 and minor 3 the header is "2-3: " plus the name and a blank line. A
            // locked tour gets no header.
            text = string.Format( "{0}-{1}: ", m_major, m_minor) + DisplayName + "\n\n";
        }

        string desc = GetDescription( _locked );
        text += desc;

        return text;
    }

    public string GetDescription( bool _locked ) {
        string text;
        if ( _locked ) {
            text = "ID_Description_LockedTour";
        } else {
            if ( m_type == Type.Tutorial ) {
                text = "ID_Description_TutorialTour";
            } else {
                text = "ID_Description_Tour";
            }
        }
        // Each of the three descriptions is formatted with the unlock points as argument 0.
        return string.Format( Strings.GetString( text ), m_pointsToUnlock );
    }

    public RaceEvent FindRace( string _name ) {
        // Returns the first race whose asset name matches, or null when none does.
        foreach ( RaceEvent race in m_races ) {
            if ( race.name == _name ) {
                return race;
            }
        }

        return null;
    }
}
