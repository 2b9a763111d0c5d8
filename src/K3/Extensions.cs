namespace K3
{
    public static class Extensions
    {
        /// <summary>
        /// The answer of the first option equal to value, else defaultanswer; e.g. value 2 with
        /// options 1 "Einer", 2 "Zwei" gives "Zwei". Options not given match nothing.
        /// </summary>
        public static string Choose(int value, int option1, string answer1, int? option2 = null, string answer2 = null, int? option3 = null, string answer3 = null, string defaultanswer = null)
        {
            if (value == option1) return answer1;
            if (value == option2) return answer2;
            if (value == option3) return answer3;
            return defaultanswer;
        }
    }
}
