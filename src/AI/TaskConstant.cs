/*
 * Holds the task names for visitor errands as constant strings, so every reference uses the same
 * text.
 */
namespace Game.AI
{
    public static class TaskConstant
    {
        public const string GO_GET_COFFEE = "go-get-coffee";
        public const string GO_GET_BREAKFAST = "go-get-breakfast";
        public const string GO_GET_LUNCH = "go-get-lunch";
        public const string GO_GET_DINNER = "go-get-dinner";
        public const string GO_GET_DRINK = "go-get-drink";
        public const string GO_VISIT_RETAIL = "go-visit-retail";
        public const string GO_VISIT_CASINO = "go-visit-casino";
        /// <summary>
        /// The after-event variants reuse the base name with an "-afterevent" suffix. For example,
        /// "go-visit-casino" becomes "go-visit-casino-afterevent".
        /// </summary>
        public const string GO_VISIT_CASINO_AFTER_EVENT = "go-visit-casino-afterevent";
        public const string GO_VISIT_RESTAURANT_AFTER_EVENT = "go-visit-restaurant-afterevent";
        public const string GO_VISIT_RETAIL_AFTER_EVENT = "go-visit-retail-afterevent";
        public const string GO_VISIT_PUB_AFTER_EVENT = "go-visit-pub-afterevent";
    }
}
