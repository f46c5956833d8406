// Stand-in for the phone's store (Microsoft.Phone.Tasks): says on the console which page it opens.
using System;

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }

        public void Show()
        {
            Console.WriteLine("Store: detail page of " + ContentIdentifier);
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("Store: review page of this game");
        }
    }
}
