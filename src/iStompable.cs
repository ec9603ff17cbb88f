/*
 * An object that can be stomped, reporting hover display, permission, StompType, and when a stomp
 * starts.
 */
using static PlayerAnimation;

public interface iStompable  
{
    bool ShowHover();

    bool IsStompEnabled();

    bool AlwaysAllowForwardJumpingStomp();

    StompType GetStompType();

    void IStartedAStomp();
}
