/*
 * Integer reason codes for list change notifications, passed as the int argument of
 * listChangeHandler along with the affected object.
 */
namespace Ralralin
{
    public struct kReasons
    {
        /// <summary>
        /// Codes run from 1 to 18 and leave 13 unused. Because the handler takes a plain int,
        /// nothing prevents other values, so a new code must not reuse an existing number.
        /// </summary>
        public const int newItem = 1;
        public const int itemChanged = 2;
        public const int itemWillBeRemoved = 3;
        public const int allItemsRemoved = 4;
        public const int itemStopsChanged = 5;
        public const int itemsReordered = 6;
        public const int twoItemsExchanged = 7;
        public const int itemValueChanged = 8;
        public const int itemRenamed = 9;
        public const int itemParamChanged = 10;
        public const int itemInserted = 11;
        public const int itemRemoved = 12;
        public const int listEmpty = 14;
        public const int itemsAdded = 15;
        public const int ItemPushed = 16;
        public const int videoImageChanged = 17;
        public const int allItemsWillBeRemoved = 18;
    }

    public delegate void listChangeHandler(int reason, object obj);
}
