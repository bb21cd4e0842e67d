/*
 * Derives a car's production time and sale price from a static per-type table, or from a price
 * given directly. The type constructor reads a tap count and five resource amounts from CarTable.
 * GetCarSellValue weights those amounts into a cost and places the price between twice and four
 * times that cost, by the share of ideal parts out of five. SetIdealPartsNumber can change that
 * share after construction, so the price read later follows the latest count. The second
 * constructor skips the table and pins the price.
 */
using System;
using System.Collections.Generic;
using static Assets.Scripts.Production_line.OfflineIncome.CarType;

namespace Assets.Scripts.Production_line.OfflineIncome
{
    public class Car
    {
        /// <summary>
        /// Each inner dictionary holds a tap count and five resource amounts. The constructor
        /// indexes all six keys, so every row must carry every CarParams key or construction throws
        /// KeyNotFoundException. Tap counts rise with each row, from 10 for Compact to 145 for
        /// Dumper, and the using static directive lets the keys name CarType members unqualified.
        /// </summary>
        public static readonly Dictionary<CarType, Dictionary<CarParams, int>>
            CarTable = new Dictionary<CarType, Dictionary<CarParams, int>>
            {
                {
                    Compact, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 10},
                        {CarParams.FirstResource, 1},
                        {CarParams.SecondResource, 1},
                        {CarParams.ThirdResource, 1},
                        {CarParams.FourthResource, 1},
                        {CarParams.FifthResource, 1}
                    }
                },
                {
                    Sedan, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 15},
                        {CarParams.FirstResource, 2},
                        {CarParams.SecondResource, 2},
                        {CarParams.ThirdResource, 1},
                        {CarParams.FourthResource, 2},
                        {CarParams.FifthResource, 2}
                    }
                },
                {
                    Hatchback, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 20},
                        {CarParams.FirstResource, 2},
                        {CarParams.SecondResource, 3},
                        {CarParams.ThirdResource, 2},
                        {CarParams.FourthResource, 3},
                        {CarParams.FifthResource, 3},
                    }
                },
                {
                    Minivan, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 25},
                        {CarParams.FirstResource, 4},
                        {CarParams.SecondResource, 4},
                        {CarParams.ThirdResource, 2},
                        {CarParams.FourthResource, 4},
                        {CarParams.FifthResource, 4},
                    }
                },
                {
                    Coupe, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 30},
                        {CarParams.FirstResource, 5},
                        {CarParams.SecondResource, 5},
                        {CarParams.ThirdResource, 3},
                        {CarParams.FourthResource, 6},
                        {CarParams.FifthResource, 5},
                    }
                },
                {
                    Combi, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 40},
                        {CarParams.FirstResource, 7},
                        {CarParams.SecondResource, 7},
                        {CarParams.ThirdResource, 5},
                        {CarParams.FourthResource, 8},
                        {CarParams.FifthResource, 7},
                    }
                },
                {
                    Cabriolet, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 50},
                        {CarParams.FirstResource, 10},
                        {CarParams.SecondResource, 10},
                        {CarParams.ThirdResource, 6},
                        {CarParams.FourthResource, 10},
                        {CarParams.FifthResource, 10},
                    }
                },
                {
                    Suv, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 60},
                        {CarParams.FirstResource, 12},
                        {CarParams.SecondResource, 13},
                        {CarParams.ThirdResource, 8},
                        {CarParams.FourthResource, 12},
                        {CarParams.FifthResource, 13},
                    }
                },
                {
                    Limousine, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 70},
                        {CarParams.FirstResource, 15},
                        {CarParams.SecondResource, 15},
                        {CarParams.ThirdResource, 10},
                        {CarParams.FourthResource, 16},
                        {CarParams.FifthResource, 16},
                    }
                },
                {
                    Offroad, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 80},
                        {CarParams.FirstResource, 19},
                        {CarParams.SecondResource, 18},
                        {CarParams.ThirdResource, 13},
                        {CarParams.FourthResource, 17},
                        {CarParams.FifthResource, 20},
                    }
                },
                {
                    Van, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 90},
                        {CarParams.FirstResource, 23},
                        {CarParams.SecondResource, 22},
                        {CarParams.ThirdResource, 15},
                        {CarParams.FourthResource, 22},
                        {CarParams.FifthResource, 25},
                    }
                },
                {
                    Lcv, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 100},
                        {CarParams.FirstResource, 29},
                        {CarParams.SecondResource, 26},
                        {CarParams.ThirdResource, 19},
                        {CarParams.FourthResource, 27},
                        {CarParams.FifthResource, 30},
                    }
                },
                {
                    Truck, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 110},
                        {CarParams.FirstResource, 35},
                        {CarParams.SecondResource, 33},
                        {CarParams.ThirdResource, 22},
                        {CarParams.FourthResource, 33},
                        {CarParams.FifthResource, 32},
                    }
                },
                {
                    Pickup, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 120},
                        {CarParams.FirstResource, 41},
                        {CarParams.SecondResource, 39},
                        {CarParams.ThirdResource, 25},
                        {CarParams.FourthResource, 38},
                        {CarParams.FifthResource, 39},
                    }
                },
                {
                    LargeCoupe, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 130},
                        {CarParams.FirstResource, 45},
                        {CarParams.SecondResource, 44},
                        {CarParams.ThirdResource, 30},
                        {CarParams.FourthResource, 45},
                        {CarParams.FifthResource, 47},
                    }
                },
                {
                    Dumper, new Dictionary<CarParams, int>
                    {
                        {CarParams.Taps, 145},
                        {CarParams.FirstResource, 55},
                        {CarParams.SecondResource, 54},
                        {CarParams.ThirdResource, 37},
                        {CarParams.FourthResource, 57},
                        {CarParams.FifthResource, 54},
                    }
                },
            };

        public readonly CarType Type;
        /// <summary>
        /// For table-built cars this equals SecondsToProducePerStand. For fixed-price cars it is
        /// the caller's value, and SecondsToProducePerStand stays 0.
        /// </summary>
        public readonly int SecondsToSell;
        /// <summary>
        /// Three seconds per tap: Compact's 10 taps give 30 seconds, and Dumper's 145 give 435.
        /// </summary>
        public readonly int SecondsToProducePerStand;

        /// <summary>
        /// Divisor for the ideal-part share; at 5 ideal parts the price reaches the upper bound of
        /// four times the resource cost.
        /// </summary>
        private const int TotalParts = 5;
        /// <summary>
        /// Not readonly because SetIdealPartsNumber rewrites it; only the table-based pricing path
        /// reads it.
        /// </summary>
        private int _numOfIdealParts;
        /// <summary>
        /// Selects the pricing path in GetCarSellValue; only the fixed-price constructor sets it to
        /// true.
        /// </summary>
        private readonly bool _hasFixedCost;
        private readonly int _fifthResourceRequired;
        private readonly int _firstResourceRequired;
        private readonly int _fixedSellCost;
        private readonly int _fourthResourceRequired;
        private readonly int _secondResourceRequired;
        private readonly int _thirdResourceRequired;

        /// <summary>
        /// Type is set first, then carType is looked up in CarTable, so a type missing from the
        /// table throws KeyNotFoundException. numOfIdealParts defaults to 0, which prices the car
        /// at the lower bound.
        /// </summary>
        public Car(CarType carType, int numOfIdealParts = 0)
        {
            Type = carType;
            var taps = CarTable[carType][CarParams.Taps];
            SecondsToProducePerStand = 3 * taps;
            // Selling time is set equal to production time, so both follow the same tap count.
            SecondsToSell = SecondsToProducePerStand;

            _firstResourceRequired = CarTable[carType][CarParams.FirstResource];
            _secondResourceRequired = CarTable[carType][CarParams.SecondResource];
            _thirdResourceRequired = CarTable[carType][CarParams.ThirdResource];
            _fourthResourceRequired = CarTable[carType][CarParams.FourthResource];
            _fifthResourceRequired = CarTable[carType][CarParams.FifthResource];

            _hasFixedCost = false;
            _numOfIdealParts = numOfIdealParts;
        }

        /// <summary>
        /// Leaves Type at its default enum value and every resource field at 0. The price then
        /// comes only from fixedSellCost, and SetIdealPartsNumber has no effect on it.
        /// </summary>
        public Car(int secondsToSell, int fixedSellCost)
        {
            SecondsToSell = secondsToSell;
            _hasFixedCost = true;
            _fixedSellCost = fixedSellCost;
        }

        /// <summary>
        /// Fixed-price cars return their stored price. Otherwise the price is the lower bound plus
        /// a fifth of the bound range for each ideal part, computed in integers.
        /// </summary>
        public int GetCarSellValue()
        {
            if (_hasFixedCost)
            {
                return _fixedSellCost;
            }

            var carTotalResourceCost = GetTotalResourceCost();
            var minimalValue = carTotalResourceCost * 2;
            var maximumValue = carTotalResourceCost * 4;

            var range = (maximumValue - minimalValue);
            // Multiplying before dividing keeps the fraction from truncating early. For Compact,
            // the cost is 1000, the bounds are 2000 and 4000, and 3 ideal parts add 2000 * 3 / 5 =
            // 1200, for a price of 3200.
            var carValue = range * _numOfIdealParts / TotalParts;

            return minimalValue + carValue;
        }

        /// <summary>
        /// Affects only the table-based price. No range check is made, so the price stays between
        /// the bounds only while callers keep the count within 0 to 5.
        /// </summary>
        public void SetIdealPartsNumber(int numOfIdealParts)
        {
            _numOfIdealParts = numOfIdealParts;
        }

        /// <summary>
        /// Multiplies each amount by a fixed weight: 200 for the first, fourth and fifth resources,
        /// 100 for the second and 300 for the third. For Sedan: 2*200 + 2*100 + 1*300 + 2*200 +
        /// 2*200 = 1700.
        /// </summary>
        private int GetTotalResourceCost()
        {
            return _firstResourceRequired * 200
                      + _secondResourceRequired * 100
                      + _thirdResourceRequired * 300
                      + _fourthResourceRequired * 200
                      + _fifthResourceRequired * 200;
        }

        public int GetNumOfIdealParts()
        {
            return _numOfIdealParts;
        }
    }
}
