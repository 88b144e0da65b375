/*
 * Reads an inter-process command from JSON in two passes: it first looks at the command name, then
 * deserialises the whole object again as the matching concrete command class. A message that is
 * unknown, has no name or is malformed is logged and produces null instead of throwing.
 * InterProcessCommandFactory turns that null into an empty command list.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Velnelor.Desktop.Core.IPC.Commands;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.IPC
{
    public class InterProcessMessageConverter : JsonConverter<InterProcessCommandBase>
    {
        /// <summary>
        /// Kept apart from the options passed to Read because those hold this converter, and
        /// CanConvert also accepts the subclasses. Deserialising a concrete type with them would
        /// lead straight back into Read.
        /// </summary>
        private static readonly JsonSerializerOptions _concreteTypeOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };

        private readonly ILogger<InterProcessMessageConverter> _logger;

        public InterProcessMessageConverter(ILogger<InterProcessMessageConverter> logger)
        {
            _logger = logger;
        }

        public override InterProcessCommandBase? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            try
            {
                // ParseValue consumes the whole current JSON value from the reader, which a
                // converter must do before returning. The document is disposed when the block
                // ends.
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // Property lookup is case-sensitive, so only these two spellings are found; a
                // property spelled "COMMANDNAME", for example, counts as missing.
                if (!root.TryGetProperty("commandName", out var commandNameProperty) &&
                    !root.TryGetProperty("CommandName", out commandNameProperty))
                {
                    _logger.LogWarning("IPC message missing CommandName property. JSON: {Json}", root.GetRawText());
                    return null;
                }

                // GetString throws if the value is not a JSON string, and the catch below turns
                // that into a logged null.
                var commandName = commandNameProperty.GetString();
                if (string.IsNullOrEmpty(commandName))
                {
                    _logger.LogWarning("IPC message has empty CommandName");
                    return null;
                }

                var rawJson = root.GetRawText();

                // Names match regardless of case, so "login" and "LOGIN" both select LoginCommand.
                // CommandName itself is read-only and comes from the subclass, not from the JSON.
                if (commandName.Equals(LoginCommand.LoginCommandName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return JsonSerializer.Deserialize<LoginCommand>(rawJson, _concreteTypeOptions);
                }

                if (commandName.Equals(RestoreWindowCommand.RestoreWindowName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return JsonSerializer.Deserialize<RestoreWindowCommand>(rawJson, _concreteTypeOptions);
                }

                if (commandName.Equals(UploadFileCommand.UploadCommandName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return JsonSerializer.Deserialize<UploadFileCommand>(rawJson, _concreteTypeOptions);
                }

                if (commandName.Equals(OpenDocumentCommand.UploadCommandName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return JsonSerializer.Deserialize<OpenDocumentCommand>(rawJson, _concreteTypeOptions);
                }

                _logger.LogWarning("Unknown IPC command name: {CommandName}", commandName);
                return null;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Unable to convert JSON message to IPC command");
                return null;
            }
        }

        /// <summary>
        /// Hands serialisation to the runtime type of value rather than the declared base type.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, InterProcessCommandBase value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }

        public override bool CanConvert(Type typeToConvert)
        {
            return typeof(InterProcessCommandBase).IsAssignableFrom(typeToConvert);
        }
    }
}
