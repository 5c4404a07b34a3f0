namespace TeldaDor.ServicePart.Utils.Actor
{
  public class Message
  {
    public int What { get; private set; }
    public object Obj { get; private set; }

    public Message(int what, object obj) {
      What = what;
      Obj = obj;
    }

    public override string ToString() {
      return "Message [what=" + What + ", obj=" + Obj + "]";
    }
  }

}
