using System;
using System.Collections.Generic;
using System.Linq;

#if UNITY_6000_0_OR_NEWER
using UnityObject = UnityEngine.Object;
#endif
using UnityEngine;
using UnityEngine.Assertions;
using Briteto.ContentLibrary;
using UnityEngine.SceneManagement;

namespace Briteto.VELNETIX
{
    public class StaticReferences : Singleton<StaticReferences>
    {
        #region Member Variables

        [Serializable]
        private class CountryFlag
        {
            [SerializeField]
            private string Name;
            [SerializeField]
            public CountryInfo.CountryEnum Country;
            [SerializeField]
            public Sprite FlagImage;
        }

        [SerializeField]
        private CountryFlag[] CountryFlags;

        [Header( "Weather" ), SerializeField]
        private WeatherConditionSprite[] weatherConditionImages;

        [Serializable]
        public class WeatherConditionSprite
        {
            public string conditionString;
            public Sprite sprite;
        }
        
        [Header( "Silks" )]
        [SerializeField]
        [EnumArray( typeof( HorseColor ) )]
        private HorseHeadColors[] horseHeadColors;

        public enum OrdinalColorSchemeIdentifier
        {
            Undefined = -1,
            
            FinishPositions,
            
            BracketColor,
            
            RaceFormDistance,
            
            RaceFormWeight,
            
            RaceFormTrackRating,
            
            RaceFormRegion,

            RaceFormMargin
        }
        
        [Serializable]
        private class OrdinalColorScheme
        {
            [SerializeField]
            private OrdinalColorSchemeIdentifier colorScheme = OrdinalColorSchemeIdentifier.Undefined;
            public OrdinalColorSchemeIdentifier ColorScheme => colorScheme;
            
            [SerializeField]
            private bool OneBasedIndex = false;
            [SerializeField]
            private bool clampColors = false;

            [SerializeField]
            private List<Color> DefaultColors = new List<Color>();
            
            [HideInInspector]
            public string Name;
            
            [Serializable]
            private class RegionOverride
            {
                [HideInInspector]
                public string Name;
                public DistributionRegion Region;
                
                public void RefreshName()
                {
                    Name = Region.ToString();
                }
                
                public List<Color> Colors = new List<Color>();
            }

            [SerializeField]
            private List<RegionOverride> RegionOverrides = new List<RegionOverride>();

            public void RefreshName()
            {
                Name = colorScheme.ToString();

                foreach ( RegionOverride region in RegionOverrides )
                {
                    region.RefreshName();
                }
            }
            
            public Color? GetColorScheme( int ColorIndex )
            {
                if ( OneBasedIndex )
                {
                    ColorIndex--;
                }
                
                List<Color> colorArrayToUse = DefaultColors;
                DistributionRegion region = DatabaseManager.LoginRegion;
                RegionOverride foundOverride = RegionOverrides.Find( x => x.Region == region );
                if ( foundOverride != null )
                {
                    colorArrayToUse = foundOverride.Colors;
                }

                if ( overrideColors != null )
                {
                    colorArrayToUse = overrideColors;
                }

                if ( clampColors )
                {
                    ColorIndex = Mathf.Clamp( ColorIndex, 0, colorArrayToUse.Count - 1 );
                }
                
                if ( colorArrayToUse != null && ColorIndex.IsInRange( 0, colorArrayToUse.Count ) )
                {
                    return colorArrayToUse[ ColorIndex ];
                }
                
                return null;
            }

            private List<Color> overrideColors = null;

            public void SetColorOverrides( List<Color> colors )
            {
                overrideColors = colors;
            }

            public List<Color> GetAllColors( bool forceDefault = false )
            {
                List<Color> colorArrayToUse = DefaultColors;
                DistributionRegion region = DatabaseManager.LoginRegion;
                RegionOverride foundOverride = RegionOverrides.Find( x => x.Region == region );
                if ( foundOverride != null )
                {
                    colorArrayToUse = foundOverride.Colors;
                }
                
                if ( overrideColors != null && !forceDefault )
                {
                    colorArrayToUse = overrideColors;
                }

                return new List<Color>( colorArrayToUse );
            }
        }
        
        [SerializeField]
        [EnumArray( typeof(OrdinalColorSchemeIdentifier) )]
        private List<OrdinalColorScheme> OrdinalColorSchemes;
        
        [Serializable]
        public class HorseHeadColors
        {
            public Color Body = Color.white;
            public Color Mane = Color.white;
        }
        
        [Serializable, Obsolete]
        public class FormGridColorScheme
        {
            private Profile profile = ProfileManager.Active;
            
            public string Name = "";
            
            public List<Color> FormGridColors = new List<Color>();
            
            [SerializeField]
            private OrdinalColorSchemeIdentifier colorScheme;
            
            [SerializeField]
            private bool OneBasedIndex = false;
            
            public Color GetColor( int colorIndex )
            {
                Profile activeProfile = ProfileManager.Active;

                if ( colorIndex >= FormGridColors.Count )
                {
                    colorIndex = FormGridColors.Count - 1;
                }

                if ( colorIndex >= 0 )
                {
                    return FormGridColors[colorIndex];
                }

                return new Color32( 60, 60, 60, 255 );
            }

            public OrdinalColorSchemeIdentifier ColorScheme => colorScheme;

            public Color GetColorScheme( int ColorIndex )
            {
                if ( FormGridColors == null )
                {
                    return Color.clear;
                }
                
                if ( OneBasedIndex )
                {
                    ColorIndex--;
                }
                
                if ( ColorIndex >= 0 )
                {
                    List<Color> colorArrayToUse = FormGridColors;
                    if ( ColorIndex < colorArrayToUse.Count )
                    {
                        return colorArrayToUse[ ColorIndex ];
                    }
                    else
                    {
                        return colorArrayToUse[ colorArrayToUse.Count - 1 ];
                    }
                }

                return Color.clear;
            }
        }
        #endregion
        
        #region Member Classes

        [Header( "Colour Schemes" )]
        [SerializeField] private Color winColor = Color.white;
        [SerializeField] private Color loseColor = Color.white;

        public Color WinColor { get { return winColor; } }
        public Color LoseColor { get { return loseColor; } }

        public EventTimeColours EventTimeColors = new EventTimeColours();
        #endregion

        #region Public Methods

        public Sprite GetCountryFlag( CountryInfo.CountryEnum country )
        {
            Sprite defaultSprite = null;
            for ( int x = 0; x < CountryFlags.Length; x++ )
            {
                if ( CountryFlags[x].Country == country )
                {
                    return CountryFlags[x].FlagImage;
                }

                if ( CountryFlags[x].Country == CountryInfo.CountryEnum.Unknown )
                {
                    defaultSprite = CountryFlags[x].FlagImage;
                }
            }

            TDebug.Assert( defaultSprite, "No Flag exists as a default flag", this );

            return defaultSprite;
        }
            
        
        public Sprite GetWeatherConditionSprite( string condition )
        {
            if ( !string.IsNullOrEmpty( condition ) && weatherConditionImages != null )
            {
                WeatherConditionSprite result = Array.Find( weatherConditionImages, x => string.Equals( x.conditionString, condition, StringComparison.InvariantCultureIgnoreCase ) );
                if ( result != null )
                {
                    return result.sprite;
                }
            }

            return null;
        }
        
        public HorseHeadColors GetHorseHeadColors( HorseColor color )
        {
            if ( horseHeadColors != null )
            {
                int intColor = (int)color;
                if ( intColor == 0 )
                {
                    return horseHeadColors[0];
                }
                else
                {
                    int index = (int)Mathf.Log( intColor, 2 );
                    if ( horseHeadColors.Length > index )
                    {
                        return horseHeadColors[index];
                    }
                    else if ( horseHeadColors.Length > 0 )
                    {
                        return horseHeadColors[0];
                    }
                }
            }

            return null;
        }
        
        public List<Color> GetFullOrdinalColorScheme( OrdinalColorSchemeIdentifier schemeIdentifier, bool forceDefault = false )
        {
            OrdinalColorScheme foundScheme = OrdinalColorSchemes.Find( x => x.ColorScheme == schemeIdentifier );

            if ( foundScheme != null )
            {
                return foundScheme.GetAllColors( forceDefault);
            }

            return null;
        }
        
        public Color GetOrdinalColorScheme( OrdinalColorSchemeIdentifier schemeIdentifier, int colorIndex )
        {
            return GetOrdinalColorScheme( schemeIdentifier, colorIndex, Color.clear );
        }

        public Color GetOrdinalColorScheme( OrdinalColorSchemeIdentifier schemeIdentifier, int colorIndex, Color defaultColor )
        {
            OrdinalColorScheme foundScheme = OrdinalColorSchemes.Find( x => x.ColorScheme == schemeIdentifier );

            Color? foundColor = null;
            if ( foundScheme != null )
            {
                foundColor = foundScheme.GetColorScheme( colorIndex );
            }

            if ( foundColor.HasValue )
            {
                return foundColor.Value;
            }

            return defaultColor;
        }

        public void SetOrdinalColorScheme( OrdinalColorSchemeIdentifier schemeIdentifier, List<Color> colors )
        {
            OrdinalColorScheme foundScheme = OrdinalColorSchemes.Find( x => x.ColorScheme == schemeIdentifier );

            if ( foundScheme != null )
            {
                foundScheme.SetColorOverrides( colors );
            }
        }

        [SerializeField]
        [Obsolete]
        public List<FormGridColorScheme> FormGridColorSchemes;
        
        [Obsolete( "USE GET ORDINAL" )]
        public Color GetFormGridColorScheme( int colorIndex, string dataName = "Default" )
        {
            Profile profile = ProfileManager.Active;

            Color defaultColor = Color.red;
            Color otherColor = new Color( 244, 0, 201 );

            if ( dataName == "Default" )
            {
                if ( FormGridColorSchemes.Count == 0 )
                {
                    return defaultColor;
                }

                return FormGridColorSchemes[0].GetColor( colorIndex );
            }
            else
            {
                for ( int i = 0; i < FormGridColorSchemes.Count; i++ )
                {
                    if ( FormGridColorSchemes[i].Name == dataName )
                    {
                        return FormGridColorSchemes[i].GetColor( colorIndex );
                    }
                }
            }

            return otherColor;
        } 
        #endregion
    }
}
