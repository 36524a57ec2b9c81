/*
 * Parses XML text into configuration items, one per element below the root, each keyed by the path
 * of element names under the root. A stack holds the current path, and a list of builders holds
 * the items in document order, with text filling the latest builder. Repeated sibling elements
 * that have text turn their parent into a List node whose children are rekeyed by position.
 */
using System.Xml;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources;

internal static class XmlConfigurationFileReader
{
    public static IConfigurationItems Read(string content)
    {
        return Read(new StringReader(content));
    }

    private static IConfigurationItems Read(TextReader textReader)
    {
        XmlReader? reader = XmlReader.Create(textReader);

        // Stops on the root start tag, so the next loop begins after it: the root adds no item,
        // never enters the stack, and its end tag meets an empty stack.
        while (reader.Read())
        {
            if (reader.IsStartElement())
            {
                break;
            }
        }

        List<ConfigurationItem.Builder> builder = [];
        Stack<string> stack = new();
        ConfigurationValueType localConfigurationValueType = ConfigurationValueType.String;

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    string? localName = reader.LocalName;

                    stack.Push(localName);

                    ConfigurationValueType? valueType = null;

                    // The attribute name matches without regard to case, and a missing or
                    // unparsable ValueType gives String as the type for this element's text.
                    if (Enum.TryParse(reader.GetAttribute("ValueType"), true, out ConfigurationValueType configurationValueType))
                    {
                        localConfigurationValueType = configurationValueType;
                        valueType = configurationValueType;
                    }
                    else
                    {
                        localConfigurationValueType = ConfigurationValueType.String;
                    }

                    // Empty elements produce no EndElement node, so their name is popped here;
                    // without a ValueType they become String items, and other elements become Node
                    // items.
                    if (reader.IsEmptyElement)
                    {
                        builder.Add(new ConfigurationItem.Builder().Key((string)new MetaKey(stack.Reverse())).Type(valueType ?? ConfigurationValueType.String));
                        _ = stack.Pop();
                    }
                    else
                    {
                        builder.Add(new ConfigurationItem.Builder().Key((string)new MetaKey(stack.Reverse())).Type(valueType ?? ConfigurationValueType.Node));
                    }

                    break;

                case XmlNodeType.EndElement:
                    // TryPop is used because the root's end tag arrives when the stack is already
                    // empty.
                    _ = stack.TryPop(out string? _);
                    break;

                // Whitespace-only content arrives as Whitespace nodes rather than Text, so the
                // switch ignores it.
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                    builder[^1].Value(reader.Value).Type(localConfigurationValueType);

                    MetaKey parentKey = new MetaKey(stack.Reverse()).ParentKey;

                    int index = builder.FindLastIndex(x => (MetaKey)x.GetKey() == parentKey && x.GetValueType() == ConfigurationValueType.List);

                    // A List parent already exists, so the current name is replaced by a position
                    // equal to the number of builders after the parent; leaf children are numbered
                    // 1, 2, 3 in order.
                    if (index != -1)
                    {
                        int count = builder.Count - 1 - index;
                        _ = stack.Pop();
                        stack.Push(count.ToString());
                        builder[^1].Key((string)new MetaKey(stack.Reverse()));
                    }
                    else
                    {
                        // A second sibling with the same path whose builder's level equals the
                        // stack depth turns the parent into a List and renumbers both siblings.
                        // Example: with the parent at index 4 and the siblings at 5 and 6, count
                        // is 2, so the earlier sibling gets 1 and the current one 2. A third
                        // sibling then finds the List and gets 3.
                        if (builder.Count > 1 && builder[^2].GetLevel() == stack.Count)
                        {
                            if ((MetaKey)builder[^2].GetKey() == new MetaKey(stack.Reverse()))
                            {
                                index = builder.FindLastIndex(x => (MetaKey)x.GetKey() == parentKey);

                                if (index != -1)
                                {
                                    builder[index].Type(ConfigurationValueType.List);

                                    int count = builder.Count - 1 - index;
                                    _ = stack.Pop();
                                    stack.Push((count - 1).ToString());
                                    builder[^2].Key((string)new MetaKey(stack.Reverse()));
                                    _ = stack.Pop();

                                    stack.Push(count.ToString());
                                    builder[^1].Key((string)new MetaKey(stack.Reverse()));
                                }
                            }
                        }
                    }

                    break;
            }
        }

        return new ConfigurationItems.Builder().AddRange(builder.Select(static x =>
        {
            return x.Build();
        })).Build();
    }
}
