// Stand-in for Unity.Behavior's authoring attributes (com.unity.behavior): NodeDescription, Condition,
// BlackboardEnum, EventChannelDescription. They describe nodes for the graph editor; here they are markers.
using System;

namespace Unity.Behavior
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class NodeDescriptionAttribute : Attribute
    {
        public NodeDescriptionAttribute(string name = "", string description = "", string story = "", string icon = "",
            string category = "", string id = "")
        {
            Name = name;
            Description = description;
            Story = story;
            Icon = icon;
            Category = category;
            Id = id;
        }

        public string Name { get; }
        public string Description { get; }
        public string Story { get; }
        public string Icon { get; }
        public string Category { get; }
        public string Id { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ConditionAttribute : NodeDescriptionAttribute
    {
        public ConditionAttribute(string name = "", string description = "", string story = "", string icon = "",
            string category = "", string id = "")
            : base(name, description, story, icon, category, id)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class EventChannelDescriptionAttribute : Attribute
    {
        public EventChannelDescriptionAttribute(string name = "", string message = "", string category = "", string id = "")
        {
            Name = name;
            Message = message;
            Category = category;
            Id = id;
        }

        public string Name { get; }
        public string Message { get; }
        public string Category { get; }
        public string Id { get; }
    }

    [AttributeUsage(AttributeTargets.Enum)]
    public class BlackboardEnumAttribute : Attribute
    {
    }
}
