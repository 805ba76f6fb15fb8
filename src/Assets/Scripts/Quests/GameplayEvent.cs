/*
 * Describes one in-game occurrence fed to quests: its GameplayEventType, optional string metadata
 * and the time it happened. The time is read from the player's GetTimeAccordingToPosition at
 * construction, so events can only be built while GameObjects.GetPlayer() returns a player. Static
 * helpers turn an input plus whether it matched something into a success or failure type, and turn
 * a missed input into its missed type. EventType exposes the enum as an int because quest save
 * objects store event types as int lists.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using System.Collections.Generic;

namespace Assets.Scripts.Quests
{
    public class GameplayEvent : RtbEventData
    {
        private GameplayEventType eventType;
        private float timestamp;

        /// <summary>
        /// metaData is the inherited field, and callers may omit it.
        /// </summary>
        public GameplayEvent(GameplayEventType eventType, Dictionary<string,string> metaData = null) {
            this.eventType = eventType;
            this.metaData = (StringToStringDictionary)metaData;
            timestamp = GameObjects.GetPlayer().GetTimeAccordingToPosition();
        }

        public int EventType
        {
            get { return (int)eventType; }
        }

        public float Timestamp
        {
            get { return timestamp; }
        }

        public static GameplayEvent GetEventOutOfInputEvent(Events.Input ev, bool matched)
        {
            return new GameplayEvent(GetEventTypeOutOfInputEvent(ev, matched));
        }

        /// <summary>
        /// matched picks the success or failure variant, so JumpClick with matched false gives
        /// FailedJump. Inputs not listed give None.
        /// </summary>
        private static GameplayEventType GetEventTypeOutOfInputEvent(Events.Input ev, bool matched)
        {
            switch (ev)
            {
                case Events.Input.AttackClick:
                    return matched ? GameplayEventType.AttackHit : GameplayEventType.AttackFail;
                case Events.Input.JumpClick:
                    return matched ? GameplayEventType.SuccessfulJump : GameplayEventType.FailedJump;
                case Events.Input.Roll:
                    return matched ? GameplayEventType.SuccessfulRollStart : GameplayEventType.FailedRollStart;
                case Events.Input.StopRoll:
                    return matched ? GameplayEventType.SuccessfullRollStop : GameplayEventType.FailedRollStop;
                case Events.Input.TransparencyClick:
                    return matched ? GameplayEventType.TransparencyHit : GameplayEventType.TransparencyFail;
            }
            return GameplayEventType.None;
        }

        /// <summary>
        /// No player state is passed, so Roll always maps to StartRollDurationMissed here.
        /// </summary>
        public static GameplayEvent GetEventOutOfMissedInputEvent(Events.Input ev)
        {
            return new GameplayEvent(GetEventTypeOutOfMissedInputEvent(ev));
        }

        private static GameplayEventType GetEventTypeOutOfMissedInputEvent(Events.Input ev, Player.State playerState = Player.State.Run)
        {
            switch (ev)
            {
                case Events.Input.AttackClick:
                    return GameplayEventType.AttackMissed;
                case Events.Input.JumpClick:
                    return GameplayEventType.JumpMissed;
                case Events.Input.Roll:
                    // Only a player already in Roll turns a missed Roll into
                    // ExtendRollDurationMissed.
                    return playerState == Player.State.Roll ? GameplayEventType.ExtendRollDurationMissed : GameplayEventType.StartRollDurationMissed;
                case Events.Input.StopRoll:
                    return GameplayEventType.RollStopMissed;
                case Events.Input.TransparencyClick:
                    return GameplayEventType.TransparencyMissed;
            }
            return GameplayEventType.None;
        }

        /// <summary>
        /// These overloads compare only the type and ignore timestamp and metadata. The int form
        /// matches entries of QuestSaveObject event lists.
        /// </summary>
        public bool Equals(GameplayEventType gpEventType)
        {
            return eventType == gpEventType;
        }

        public bool Equals(int gpEventType)
        {
            return (int) eventType == gpEventType;
        }

        public override string ToString()
        {
            return "timestamp: " + timestamp + ", type: " + eventType;
        }
    }
}
