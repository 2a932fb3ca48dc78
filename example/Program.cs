/*
 * Builds one Person and writes it with EntityHelper as a ┋-separated entity string and as JSON. It
 * then reads each text back into a fresh Person and prints its fields beside the original text.
 */
using System;
using SelreVik.Silverlight;

namespace Example
{
    /// <summary>
    /// 示例实体类
    /// </summary>
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public double Height { get; set; }
        public byte[] Photo { get; set; }
    }

    class Program
    {
        static void Main()
        {
            // The name holds a comma, an apostrophe and a colon, so the output shows how each
            // format handles these characters.
            Person person = new Person { Name = "Li, 'Lei': 1", Age = 30, Height = 1.75, Photo = new byte[] { 1, 2, 3 } };

            string entityString = new EntityHelper<Person>(person).ToEntityString();
            string json = new EntityHelper<Person>(person).ToJSON();
            Console.WriteLine("ToEntityString: " + entityString);
            Console.WriteLine("ToJSON:         " + json);

            // The first argument is the source entity; the second, empty Person is the target that
            // gets filled and returned.
            Print("FromEntityString", new EntityHelper<Person>(person, new Person()).FromEntityString(entityString));
            Print("FromJSON", new EntityHelper<Person>(person, new Person()).FromJSON(json));
        }

        static void Print(string title, Person p)
        {
            // The "R" format prints Height with enough digits to show that it came back exactly,
            // and Photo is printed as base64.
            Console.WriteLine(title + ": Name=" + p.Name + ", Age=" + p.Age + ", Height=" + p.Height.ToString("R") + ", Photo=" + Convert.ToBase64String(p.Photo));
        }
    }
}
