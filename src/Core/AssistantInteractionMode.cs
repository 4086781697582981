namespace ZendeRia.Core;

/// <summary>How the AI's commands are carried out.</summary>
public enum AssistantInteractionMode
{
    /// <summary>
    /// Commands run only inside Zentemex Recover: they are sent to it over the IPC pipe.
    /// </summary>
    InternalActionsOnly
}
