/*
 * Checks the movement curves and the sorted queue directly, with no game started:
 * ParabolicMovement and LinearMovement are sampled at chosen x values, and PriorityArrayQueue is
 * filled with the local Item type, which orders by x alone.
 */
using System;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The rules the run rests on: the movement curves, the order of pointers and timers (one sorted queue).
    /// </summary>
    public class GameplayRulesTests
    {
        class Item : IComparable
        {
            public float x;
            public string name;

            public Item(float x, string name)
            {
                this.x = x;
                this.name = name;
            }

            // As InputEventPointer: never 0, so equal x keep their order of arrival.
            public int CompareTo(object obj)
            {
                return x < ((Item)obj).x ? -1 : 1;
            }
        }

        [Fact]
        public void ParabolaPassesThroughItsThreePointsAndPeaksAtTheVertex()
        {
            var start = new Vector2(10f, 1f);
            var jump = new ParabolicMovement(start, new Vector2(2.5f, 2.5f), new Vector2(5f, 0f));

            // The asserts put the curve through (10, 1), the vertex (12.5, 3.5) and (15, 1), so
            // its curvature is -2.5 / 2.5² = -0.4, and one unit from the vertex lies 0.4 below it.
            Assert.Equal(1f, jump.GetYPosition(10f), 4);
            Assert.Equal(3.5f, jump.GetYPosition(12.5f), 4);
            Assert.Equal(1f, jump.GetYPosition(15f), 4);
            Assert.False(jump.PeakCrossed(12.4f));
            // PeakCrossed turns true at the vertex x itself, not only past it.
            Assert.True(jump.PeakCrossed(12.5f));

            // The fall from rest has its peak at its start, and the same curvature as the jump.
            var fall = new ParabolicMovement(start, new Vector2(-2.5f, -2.5f), new Vector2(2.5f, -2.5f));
            Assert.True(fall.PeakCrossed(10f));
            Assert.Equal(1f - 0.4f, fall.GetYPosition(11f), 4);
            Assert.Equal(3.5f - 0.4f, jump.GetYPosition(13.5f), 4);
        }

        [Fact]
        public void LineFollowsItsSlopeAndHasNoPeak()
        {
            var line = new LinearMovement(new Vector2(2f, 1f), 0.5f);

            // From (2, 1) with slope 0.5, x = 6 gives 1 + 0.5 × 4 = 3.
            Assert.Equal(1f, line.GetYPosition(2f), 4);
            Assert.Equal(3f, line.GetYPosition(6f), 4);
            Assert.False(line.PeakCrossed(100f));
        }

        [Fact]
        public void PriorityArrayQueueSortsOnInsertAndPeeksNullWhenEmpty()
        {
            var queue = new PriorityArrayQueue<Item>();
            Assert.True(queue.Empty());
            Assert.Null(queue.Peek());

            // Inserted out of order, with c and d tied at 5: sorting gives a, b, c, d, and c stays
            // before d because it arrived first.
            foreach (var item in new[] { new Item(5, "c"), new Item(1, "a"), new Item(5, "d"), new Item(3, "b") })
            {
                queue.Enqueue(item);
            }

            Assert.Equal("abcd", string.Concat(queue.ToList().Select(i => i.name)));
            Assert.Equal("a", queue.Peek().name);
            Assert.Equal("a", queue.Dequeue().name);
            Assert.Equal("b", queue.Dequeue().name);
            Assert.False(queue.Empty());
            queue.Clear();
            Assert.Null(queue.Peek());
        }
    }
}
