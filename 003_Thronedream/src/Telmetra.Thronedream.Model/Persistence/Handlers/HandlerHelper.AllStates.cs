/*
 * Applies one JSON property edit to the main game state, then repeats it under each task state key
 * in TaskStateNames that holds a non-null value. This keeps the property the same across all
 * stored states.
 */
namespace Telmetra.Thronedream.Model.Persistence.Handlers {
    internal static partial class HandlerHelper {
        // A saved game holds the game state and, for each pending task, the state the task started from.
        public static string AddPropertyToAllStates(string json, string propertyName, object value, bool addObjectTypeInfo = false) {
            json = JsonHelper.AddProperty(json, propertyName, value, addObjectTypeInfo);
            foreach (var taskStateName in TaskStateNames) {
                // Task states that are absent or null are skipped rather than given the property.
                if (JsonHelper.ContainsKeyWithNonNull(json, taskStateName)) {
                    json = JsonHelper.AddProperty(json, $"{taskStateName}.{propertyName}", value, addObjectTypeInfo);
                }
            }
            return json;
        }

        /// <summary>
        /// Same walk as AddPropertyToAllStates, but it replaces the value of an existing property
        /// instead of adding one.
        /// </summary>
        public static string ReplacePropertyInAllStates(string json, string propertyName, object value) {
            json = JsonHelper.ReplaceProperty(json, propertyName, value);
            foreach (var taskStateName in TaskStateNames) {
                if (JsonHelper.ContainsKeyWithNonNull(json, taskStateName)) {
                    json = JsonHelper.ReplaceProperty(json, $"{taskStateName}.{propertyName}", value);
                }
            }
            return json;
        }
    }
}
