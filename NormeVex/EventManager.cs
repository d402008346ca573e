/*
 * Keeps a process-wide map from string ids to lists of AutoResetEvent handles, so threads can
 * register a handle under an id and any thread can signal every handle under it. All access goes
 * through one lock.
 */
using System.Collections.Generic;
using System.Threading;

namespace NormeVex {
	public static class EventManager {

		static object eventLock;
		static Dictionary<string, List<AutoResetEvent>> eventMap;

		static EventManager() {
			eventLock = new object();
			eventMap = new Dictionary<string, List<AutoResetEvent>>();
		}

		public static void RegisterEvent(string id, AutoResetEvent newEvent) {
			lock(eventLock) {
				List<AutoResetEvent> eventList;
	
				// The list for an id is created on first registration; registering the same handle
				// twice stores it twice.
				if(!eventMap.TryGetValue(id, out eventList)) {
					eventList = new List<AutoResetEvent>();
					eventMap.Add(id, eventList);
				}
			
				eventList.Add(newEvent);
			}
		}

		public static void UnregisterEvent(string id, AutoResetEvent registeredEvent) {
			lock(eventLock) {
				List<AutoResetEvent> eventList;
				if(eventMap.TryGetValue(id, out eventList)) {
					// Removes one occurrence, and an emptied list stays in the map.
					eventList.Remove(registeredEvent);
				}
			}
		}

		public static void SignalEvent(string id) {
			lock(eventLock) {
				List<AutoResetEvent> eventList;
				// Unknown ids are ignored.
				if(eventMap.TryGetValue(id, out eventList)) {
					foreach(AutoResetEvent ev in eventList) {
						ev.Set();
					}
				}
			}
		}
	}
}
