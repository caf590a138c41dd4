/*
 * Estimates how much powered-up time went to each of two states from a sparse, timestamped event
 * log. Estimate sorts the events and walks them once, tracking whether the device is powered, the
 * current state and the previous event time. It credits each gap to the current StateContext, and
 * caps a gap at twice the half interval. StateContext keeps the running length of its open session
 * and turns it into a Session record when the session ends. Time seen before any state is known
 * goes to the first state that appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    public class StateTimeEstimationHelper
    {
        public enum Event
        {
            None = 0,
            StartUp = 1,
            CloseDown = 2,
            LandMark = 3,
            State1 = 4, //state.State1
            State2 = 5, //state.State2
            State1ToState2 = 6,
            State2ToState1 = 7,
        }

        /// <summary>
        /// Values match Event.State1 and Event.State2, so an event can be cast straight to a State.
        /// </summary>
        private enum State
        {
            None = 0,
            State1 = 4,
            State2 = 5,
        }
        
        /// <summary>
        /// Collects the time for one state. AddTimeLength grows the open session's total,
        /// StartSession sets its start, and DoneSession files a Session and resets; a session is
        /// kept only if StartSession ran before DoneSession.
        /// </summary>
        public class StateContext
        {
            public enum Reason
            {
                NotSpecified = 0,

                ImplicitStart = 1,

                ImplicitEnd = 2,

                ImplicitStateChange = 3,

                StateChange = 4,

                PowerUp = 5,

                PowerDown = 6,
            }

            private Reason _startReason;
            private DateTimeOffset _startTime;

            internal TimeSpan AddTimeLength(TimeSpan length)
            {
                return _timeLength += length;
            }

            internal void StartSession(Reason startReason, DateTimeOffset startTime)
            {
                _startReason = startReason;
                _startTime = startTime;
            }

            /// <summary>
            /// A session with no start reason is dropped, but its accumulated time is still
            /// cleared.
            /// </summary>
            internal void DoneSession(Reason endReason, DateTimeOffset endTime)
            {
                if (_startReason != Reason.NotSpecified)
                {
                    Sessions.Add(new Session(
                        _startTime, endTime,
                        _startReason, endReason,
                        _timeLength
                        ));
                }
                _timeLength = TimeSpan.Zero;
                _startReason = Reason.NotSpecified;
            }

            public int TransitionCount = 0;

            public List<Session> Sessions = new();

            public record Session(DateTimeOffset StartTime, DateTimeOffset EndTime, Reason StartReason, Reason EndReason, TimeSpan EstimatedLength);

            private TimeSpan _timeLength = TimeSpan.Zero;
        }

        /// <summary>
        /// Throws on null or empty events. fromTime and toTime only clamp the implied power-up and
        /// power-down times; events outside them are still counted. The third value is null once
        /// any state or transition event has been seen.
        /// </summary>
        public static (StateContext state1Context, StateContext state2Context, StateContext stateAbsentContext) Estimate(
            DateTimeOffset fromTime, DateTimeOffset toTime,
            IEnumerable<(DateTimeOffset time, Event evt, TimeSpan? interval)> events, TimeSpan defaultInterval, Action<string> logger = null)
        {
            ArgumentNullException.ThrowIfNull(events);
            if (!events.Any())
                throw new ArgumentException("'events' should not be empty");

            var orderedEvents = events
                .OrderBy(x => x.time)
                .ToArray();

            // An event's interval is half the allowed gap. The first non-null one in time order,
            // else defaultInterval, applies until a later event sets another.
            var firstSetInterval = orderedEvents.Where(i => i.interval != null).Select(i => i.interval).FirstOrDefault();
            TimeSpan halfInterval = firstSetInterval ?? defaultInterval;
            TimeSpan interval = halfInterval * 2;

            var stateContextMap = new Dictionary<State, StateContext>()
            {
                [State.State1] = new StateContext(),
                [State.State2] = new StateContext(),
            };

            var stateAbsentContext = new StateContext();
            var currentContext = stateAbsentContext;

            var inPoweredUp = false;
            State currentState = State.None;
            DateTimeOffset? lastEventTime = null;

            for (var i = 0; i < orderedEvents.Length; i++)
            {
                var evt = orderedEvents[i].evt;
                var calculatedEvent = evt;

                var time = orderedEvents[i].time;

                var eventInterval = orderedEvents[i].interval;
                if (eventInterval != null)
                {
                    halfInterval = eventInterval.Value;
                    interval = halfInterval * 2;
                }

                // Gaps longer than one full interval count only the interval; with halfInterval 5
                // min, a 30 min gap adds 10 min.
                var timeLength = lastEventTime.HasValue ? time - lastEventTime.Value : TimeSpan.Zero;
                if (timeLength > interval)
                {
                    timeLength = interval;
                }

                // An event while powered down implies the device came up half an interval earlier,
                // but not before fromTime or the previous event. For example, State1 at 10:00 with
                // halfInterval 5 min, an earlier fromTime and no earlier event starts a session at
                // 9:55 and counts 5 min.
                if (!inPoweredUp &&
                    evt is not Event.StartUp &&
                    evt is not Event.CloseDown)
                {
                    var impliedPowerUpTime = time - halfInterval;
                    if (impliedPowerUpTime < fromTime)
                        impliedPowerUpTime = fromTime;

                    if (lastEventTime.HasValue && impliedPowerUpTime < lastEventTime)
                        impliedPowerUpTime = lastEventTime.Value;

                    timeLength = time - impliedPowerUpTime;
                    // The powered-up run begins at the implied start, so a midpoint split below
                    // stays inside it.
                    lastEventTime = impliedPowerUpTime;

                    inPoweredUp = true;

                    currentContext.StartSession(StateContext.Reason.ImplicitStart, impliedPowerUpTime);
                }

                if (evt is Event.State1 or Event.State2)
                {
                    var currentEventState = (State)evt;

                    if (currentState != currentEventState)
                    {
                        // Before any state is known, time sits in the absent context. That context
                        // is handed over as this state's context, so the earlier time and the open
                        // session become this state's.
                        if (currentState == State.None)
                        {
                            currentContext.AddTimeLength(timeLength);

                            stateContextMap[currentEventState] = stateAbsentContext;

                            stateAbsentContext = null;
                            currentContext = stateContextMap[currentEventState];
                        }
                        else
                        {
                            // Switching states splits the gap at its midpoint. State1 then State2
                            // eight minutes later gives each 4 min, with one session ending and
                            // the next starting at the midpoint.
                            var timeMiddle = lastEventTime!.Value + (time - lastEventTime.Value) / 2;

                            currentContext.AddTimeLength(timeLength / 2);
                            currentContext.DoneSession(StateContext.Reason.ImplicitStateChange, timeMiddle);

                            currentContext = stateContextMap[currentEventState];
                            currentContext.TransitionCount++;
                            currentContext.StartSession(StateContext.Reason.ImplicitStateChange, timeMiddle);
                            currentContext.AddTimeLength(timeLength / 2);
                        }

                        currentState = currentEventState;
                    }
                    else
                    {
                        currentContext.AddTimeLength(timeLength);
                    }
                }
                else if (evt is Event.State1ToState2 or Event.State2ToState1)
                {
                    // The gap up to an explicit transition belongs wholly to the state being left,
                    // and the new session starts at the event time itself.
                    currentContext.AddTimeLength(timeLength);

                    var newState = (evt == Event.State1ToState2 ? State.State2 : State.State1);

                    if (currentState == State.None)
                    {
                        // With no state seen yet, the transition names the state being left, so
                        // the absent context becomes that state's context and is closed here.
                        var newStateForOldStateAbsentContext = (evt == Event.State1ToState2 ? State.State1 : State.State2);

                        stateContextMap[newStateForOldStateAbsentContext] = stateAbsentContext;
                        stateAbsentContext.DoneSession(StateContext.Reason.StateChange, time);
                        stateAbsentContext = null;
                    }
                    else if (currentState != newState)
                    {
                        // A transition into the state already current leaves its session open with
                        // its time still accumulating; StartSession below only moves the start to
                        // this event.
                        currentContext.DoneSession(StateContext.Reason.StateChange, time);
                    }

                    currentContext = stateContextMap[newState];
                    currentContext.TransitionCount++;
                    currentContext.StartSession(StateContext.Reason.StateChange, time);

                    currentState = newState;
                }
                else if (evt is Event.CloseDown)
                {
                    // A CloseDown while already powered down is ignored, and its gap is counted
                    // nowhere.
                    if (inPoweredUp)
                    {
                        currentContext.AddTimeLength(timeLength);

                        currentContext.DoneSession(StateContext.Reason.PowerDown, time);
                        inPoweredUp = false;
                    }
                }
                else if (evt is Event.StartUp)
                {
                    if (inPoweredUp)
                    {
                        currentContext.AddTimeLength(timeLength);
                    }
                    else
                    {
                        // The gap since the last event is not added on power-up, since the device
                        // was down during it.
                        inPoweredUp = true;
                        currentContext.StartSession(StateContext.Reason.PowerUp, time);
                    }
                }
                else if (evt is Event.LandMark)
                {
                    currentContext.AddTimeLength(timeLength);
                }

                lastEventTime = time;
            }

            // A still-open session is taken to end half an interval after the last event, but no
            // later than toTime. With the last event at 10:08 and halfInterval 5 min, it ends at
            // 10:13 and adds 5 min.
            if (inPoweredUp)
            {
                var impliedPowerDownTime = lastEventTime!.Value + halfInterval;
                if (impliedPowerDownTime > toTime)
                    impliedPowerDownTime = toTime;
                var finalTimeLength = impliedPowerDownTime - lastEventTime.Value;

                currentContext.AddTimeLength(finalTimeLength);

                currentContext.DoneSession(StateContext.Reason.ImplicitEnd, impliedPowerDownTime);
            }

            // The first two values come from the map, which may hold the former absent context.
            return (stateContextMap[State.State1], stateContextMap[State.State2], stateAbsentContext);
        }
    }

}
