// Stand-in for SimpleJSON: HeadApp's files only import the namespace.
namespace SimpleJSON { internal class Placeholder { } }
