// Stand-in for the publisher SDK's NPNotificationData (a local push) and its Builder.
namespace NPA
{
    public class NPNotificationData
    {
        public int Id;
        public string Title;
        public string Message;
        public int PushType;
        public NPNotificationTime Time;
        public string Meta;
        public int BadgeNumber;
        public string GroupId;

        public class Builder
        {
            private readonly NPNotificationData data = new NPNotificationData();

            public Builder(int notificationId)
            {
                data.Id = notificationId;
            }

            public Builder setTitle(string title) { data.Title = title; return this; }
            public Builder setMessage(string message) { data.Message = message; return this; }
            public Builder setPushType(int pushType) { data.PushType = pushType; return this; }
            public Builder setTime(NPNotificationTime time) { data.Time = time; return this; }
            public Builder setMeta(string meta) { data.Meta = meta; return this; }
            public Builder setBadgeNumber(int badgeNumber) { data.BadgeNumber = badgeNumber; return this; }
            public Builder setGroupId(string groupId) { data.GroupId = groupId; return this; }

            public NPNotificationData build()
            {
                return data;
            }
        }
    }
}
