// Stand-in for the publisher SDK's NXPToyUserInfo.
namespace NPA
{
    public class NXPToyUserInfo
    {
        public long npsn;
        public string name;
        public string email;
        public string birthDay;
        public string firstName;
        public string lastName;
        public string pictureUrl;
        public int age_range_max;
        public int age_range_min;
        public int gender;
        public int memType;
        public string subID;
        public string memID;
    }
}
