/*
 * Describes what a summon spawns and where, and passes the actual work to SummonModule through
 * shared query objects. A SummonGroup holds candidate elements, candidate cells and a Count.
 * Select hands the group to a SelectQuery and returns the chosen SummonTarget pairs, and each pair
 * forwards Summon to its element with its cell. SummonElement.Check and Summon fill a query, run
 * it and read its result; when no handler processes the query they log an error and return false
 * or null. Elements and groups read and write themselves as JSON objects in a fixed property
 * order. SummonTypeEx maps summon types to level support, bomb types and gift box colours.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Melvezo;

namespace MT
{
    public static class SummonTypeEx
    {
        /// <summary>
        /// Only the types listed here return true; every other type reports no level.
        /// </summary>
        public static bool HasLevel(this SummonType summonType)
        {
            switch (summonType)
            {
                case SummonType.Pin:
                case SummonType.Ice:
                case SummonType.Balloon:
                case SummonType.BombBalloon:
                case SummonType.Pudding:
                case SummonType.Gemstone:
                    return true;

                default:
                    return false;
            }
        }

        public static BombType ToBombType(this SummonType summonType)
        {
            // Types that aren't bombs map to BombType.None rather than throwing.
            switch (summonType)
            {
                case SummonType.Homing:
                    return BombType.Homing;
                case SummonType.Horizontal:
                    return BombType.Horizontal;
                case SummonType.Vertical:
                    return BombType.Vertical;
                case SummonType.Round:
                    return BombType.Round;
                case SummonType.Cube:
                    return BombType.Cube;
                default:
                    return BombType.None;
            }
        }

        /// <summary>
        /// 연쇄 병약상자에서 소환가능한 종류를 <see cref="TileColor"/>로 반환한다.
        /// </summary>
        public static TileColor ToTileColor(this SummonType summontType)
        {
            // Inverse of ToGiftBoxSummonType. Any type other than the six gift boxes throws
            // ArgumentOutOfRangeException.
            switch (summontType)
            {
                case SummonType.GiftBoxRed:     return TileColor.Red;
                case SummonType.GiftBoxGreen:   return TileColor.Green;
                case SummonType.GiftBoxYellow:  return TileColor.Yellow;
                case SummonType.GiftBoxBlue:    return TileColor.Blue;
                case SummonType.GiftBoxCyan:    return TileColor.Cyan;
                case SummonType.GiftBoxMagenta: return TileColor.Magenta;
                default: throw new ArgumentOutOfRangeException(nameof(summontType), summontType, null);
            }
        }

        /// <summary>
        /// <see cref="TileColor"/>를 소환가능한 연쇄병약상자 종류로 반환한다.
        /// </summary>
        public static SummonType ToGiftBoxSummonType(this TileColor tileColor)
        {
            // Colours other than the six listed throw instead of mapping to a default.
            switch (tileColor)
            {
                case TileColor.Red:     return SummonType.GiftBoxRed;
                case TileColor.Green:   return SummonType.GiftBoxGreen;
                case TileColor.Yellow:  return SummonType.GiftBoxYellow;
                case TileColor.Blue:    return SummonType.GiftBoxBlue;
                case TileColor.Cyan:    return SummonType.GiftBoxCyan;
                case TileColor.Magenta: return SummonType.GiftBoxMagenta;
                default: throw new ArgumentOutOfRangeException(nameof(tileColor), tileColor, null);
            }
        }
    }

    public class SummonElement
    {
        public SummonType Type;
        public int Level;

        public SummonElement()
        {
        }

        /// <summary>
        /// Sets the shared query's fields right before Query and reads Result right after. An
        /// unprocessed query is logged and counts as false.
        /// </summary>
        public bool Check(PointI cell)
        {
            checkQuery.Element = this;
            checkQuery.Cell = cell;

            if (checkQuery.Query() == false)
            {
                UnityEngine.Debug.LogErrorFormat("CheckQuery가 처리되지 않았습니다. 요청된 Query = Type:{0}, Level:{1}", Type, Level);
                return false;
            }

            return checkQuery.Result;
        }

        /// <summary>
        /// Follows the same pattern with the shared SummonQuery, adding the ordering entity. It
        /// returns null when no handler processed the query.
        /// </summary>
        public Tile Summon(PointI cell, EntityBase orderEntity)
        {
            summonQuery.OrderEntity = orderEntity;
            summonQuery.Element = this;
            summonQuery.Cell = cell;

            if (summonQuery.Query() == false)
            {
                UnityEngine.Debug.LogErrorFormat("SummonQuery가 처리되지 않았습니다. 요청된 Query = Type:{0}, Level:{1}", Type, Level);
                return null;
            }

            return summonQuery.Tile;
        }

        public void Serialize(JsonWriter w)
        {
            w.StartObject();
            w.PropertyEnumInt("Type", Type);
            w.Property("Level", Level);
            w.EndObject();
        }

        /// <summary>
        /// Reads Type and then Level, the same order Serialize writes them.
        /// </summary>
        public void Deserialize(JsonReader r)
        {
            r.StartObject();
            r.PropertyEnumInt("Type", out Type);
            r.Property("Level", out Level);
            r.EndObject();
        }

        /// <summary>
        /// One instance of each query serves every SummonElement and is overwritten on each call,
        /// so a result must be read before the next Check or Summon.
        /// </summary>
        static SummonModule.CheckQuery checkQuery = new SummonModule.CheckQuery();
        static SummonModule.SummonQuery summonQuery = new SummonModule.SummonQuery();
    }

    public class SummonGroup
    {
        public List<SummonElement> Elements;
        public List<PointI> Cells;
        public int Count;

        public SummonGroup()
        {
            Elements = new List<SummonElement>();
            Cells = new List<PointI>();
        }

        /// <summary>
        /// An unprocessed query gives a fresh empty list. Otherwise it returns the Targets list
        /// held by the shared query.
        /// </summary>
        public List<SummonTarget> Select()
        {
            selectQuery.Group = this;

            if (selectQuery.Query() == false)
            {
                UnityEngine.Debug.LogError("SelectQuery가 처리되지 않았습니다.");
                return new List<SummonTarget>();
            }

            return selectQuery.Targets;
        }

        public void Serialize(JsonWriter w)
        {
            w.StartObject();

            w.StartArrayProperty("Elements");

            foreach (var elem in Elements)
            {
                elem.Serialize(w);
            }

            w.End();

            w.Property("Cells", Cells);
            w.Property("Count", Count);

            w.End();
        }

        /// <summary>
        /// Reads Elements, Cells and Count in the order Serialize writes them. Both lists are
        /// cleared first, so a reused group is replaced rather than extended.
        /// </summary>
        public void Deserialize(JsonReader r)
        {
            r.StartObject();

            Elements.Clear();
            r.PropertyName("Elements");
            r.StartArray();

            while (r.TryEndArray() == false)
            {
                var elem = new SummonElement();
                elem.Deserialize(r);
                Elements.Add(elem);
            }

            Cells.Clear();
            r.PropertyName("Cells");
            r.StartArray();

            while (r.TryEndArray() == false)
            {
                PointI cell;
                r.Object(out cell);
                Cells.Add(cell);
            }

            r.Property("Count", out Count);

            r.EndObject();
        }

        static SummonModule.SelectQuery selectQuery = new SummonModule.SelectQuery();
    }

    public class SummonTarget
    {
        public SummonElement Element;
        public PointI Cell;

        public SummonTarget()
        {
        }

        /// <summary>
        /// Pairs a chosen element with a chosen cell, so the summon needs only the ordering entity
        /// when it runs.
        /// </summary>
        public Tile Summon(EntityBase orderEntity)
        {
            return Element.Summon(Cell, orderEntity);
        }
    }
}
