/*
 * Throttles input events: each input may have a minimum interval, set once, and Add accepts an
 * event only if that interval has passed since the last accepted one, recording only accepted
 * times.
 */
using System.Collections.Generic;

public class InputEventsCooldowns
{
    private Dictionary<Events.Input, float> cooldowns = new Dictionary<Events.Input, float>();
    private Dictionary<Events.Input, float> events = new Dictionary<Events.Input, float>();

    public bool AddCooldown(Events.Input inputEvent, float cooldown)
    {
        // The first cooldown for an input is kept; later calls return false and leave it
        // unchanged.
        if (!cooldowns.ContainsKey(inputEvent))
        {
            cooldowns.Add(inputEvent, cooldown);
            return true;
        }

        return false;
    }
    
    public bool Add(Events.Input inputEvent, float time)
    {
        float lastTime = 0;
        float requestedCooldown = 0;
        // An input without a cooldown gets 0, so any event after the first is accepted as long as
        // time does not go backward.
        cooldowns.TryGetValue(inputEvent, out requestedCooldown);
        if (events.TryGetValue(inputEvent, out lastTime))
        {
            // With cooldown 0.5, events at 1.0 and 1.5 are accepted, but one at 1.3 is refused and
            // leaves 1.0 as the last time.
            if (time - lastTime >= requestedCooldown)
            {
                events.Remove(inputEvent);
                events.Add(inputEvent, time);
                return true;
            }
        }
        else
        {
            events.Add(inputEvent, time);
            return true;
        }

        return false;
    }

    public bool Remove(Events.Input inputEvent)
    {
        // Forgetting the last time lets the next Add pass regardless of its cooldown.
        if (events.ContainsKey(inputEvent))
        {
            events.Remove(inputEvent);
            return true;
        }

        return false;
    }

    public void Clear()
    {
        // Cooldowns are cleared too, so AddCooldown must be called again.
        cooldowns.Clear();
        events.Clear();
    }
    
}
