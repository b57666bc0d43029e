using Newtonsoft.Json;
using UnityEngine;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// container class for holding the expected payouts from an exotic bet type.
	/// </summary>
	public class ExoticPayouts
	{		
		public ExoticPayouts() {
			QuinellaPayout = null;
			ExactaPayout = null;
			TrifectaPayout = null;
			SuperfectaPayout = null;
		}

		public ExoticPayouts(float? quinellaPayout, float? exactaPayout, float? trifectaPayout, float? superfectaPayout) {
			QuinellaPayout = quinellaPayout;
			ExactaPayout = exactaPayout;
			TrifectaPayout = trifectaPayout;
			SuperfectaPayout = superfectaPayout;
		}

		public float? QuinellaPayout { get; private set; }
		public float? ExactaPayout { get; private set; }
		public float? TrifectaPayout { get; private set; }
		public float? SuperfectaPayout { get; private set; }
			
		/// <summary>
		/// tries to set the payout, if its an exotic otherwise it will fail.
		/// </summary>
		/// <param name="betType"></param>
		/// <param name="payout"></param>
		/// <param name="onlyUpdateIfBest">only set the payout if its better than what we already have (used when we want to display the lowest possible payout)</param>
		public void SetPayout(BetType betType, float payout , bool onlyUpdateIfBest = false) {
			if (betType.IsExotic()) {
                if (onlyUpdateIfBest)
                {
                    var currentPayout = GetPayout(betType);
                    if (currentPayout != null && currentPayout > payout)
                        return;
                }
                switch (betType) {
					case BetType.Quinella:
						QuinellaPayout = payout;
						break;
					case BetType.Exacta:
						ExactaPayout =payout;
						break;
					case BetType.Trifecta:
						TrifectaPayout = payout;
						break;
					case BetType.FirstFour:
						SuperfectaPayout = payout;
						break;
					default:
					FF7Debug.LogError("Unhandled SET exotic payout type: " + betType.ToString());
					break;
				}
			}
		}

		/// <summary>
		/// get the payout for an exotic bet type.
		/// </summary>
		/// <param name="betType"></param>
		/// <returns></returns>
		public float? GetPayout(BetType betType)
        {			
			if (betType.IsExotic()) {
				switch ( betType ) {
					case BetType.Quinella:
						return QuinellaPayout;
					case BetType.Exacta:
						return ExactaPayout;
					case BetType.Trifecta:
						return TrifectaPayout;
					case BetType.FirstFour:
						return SuperfectaPayout;
					default:
						FF7Debug.LogError("Unhandled GET exotic payout type: " + betType.ToString());
						break;
				}
			}
			return null;
		}
    }

}
