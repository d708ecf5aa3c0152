using System;

namespace RenteRo
{
    // Request parameter objects: HTTP.REQUEST sends their public properties, so the server receives Item1..ItemN (the route first).
    public class g<T1> : Tuple<T1> { public g(T1 item1) : base(item1) { } }
    public class g<T1, T2> : Tuple<T1, T2> { public g(T1 item1, T2 item2) : base(item1, item2) { } }
    public class r<T1> : Tuple<T1> { public r(T1 item1) : base(item1) { } }
    public class S<T1> : Tuple<T1> { public S(T1 item1) : base(item1) { } }
    public class S<T1, T2> : Tuple<T1, T2> { public S(T1 item1, T2 item2) : base(item1, item2) { } }
    public class n<T1, T2> : Tuple<T1, T2> { public n(T1 item1, T2 item2) : base(item1, item2) { } }
    public class m<T1, T2> : Tuple<T1, T2> { public m(T1 item1, T2 item2) : base(item1, item2) { } }
    public class q<T1, T2, T3, T4, T5> : Tuple<T1, T2, T3, T4, T5> { public q(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5) : base(item1, item2, item3, item4, item5) { } }
    public class a<T1> : Tuple<T1> { public a(T1 item1) : base(item1) { } }
    public class j<T1, T2> : Tuple<T1, T2> { public j(T1 item1, T2 item2) : base(item1, item2) { } }
    public class aw<T1, T2, T3> : Tuple<T1, T2, T3> { public aw(T1 item1, T2 item2, T3 item3) : base(item1, item2, item3) { } }
    public class ak<T1, T2, T3> : Tuple<T1, T2, T3> { public ak(T1 item1, T2 item2, T3 item3) : base(item1, item2, item3) { } }
    public class am<T1, T2, T3> : Tuple<T1, T2, T3> { public am(T1 item1, T2 item2, T3 item3) : base(item1, item2, item3) { } }
    public class av<T1, T2, T3> : Tuple<T1, T2, T3> { public av(T1 item1, T2 item2, T3 item3) : base(item1, item2, item3) { } }
    public class Api<T1> : Tuple<T1> { public Api(T1 item1) : base(item1) { } }
    public class Link<T1> : Tuple<T1> { public Link(T1 item1) : base(item1) { } }
    public class Route<T1> : Tuple<T1> { public Route(T1 item1) : base(item1) { } }
    public class RequestOptions<T1> : Tuple<T1> { public RequestOptions(T1 item1) : base(item1) { } }
    public class CacheParametr<T1> : Tuple<T1> { public CacheParametr(T1 item1) : base(item1) { } }
    public class TRequest<T1, T2> : Tuple<T1, T2> { public TRequest(T1 item1, T2 item2) : base(item1, item2) { } }
    public class TRequest<T1, T2, T3> : Tuple<T1, T2, T3> { public TRequest(T1 item1, T2 item2, T3 item3) : base(item1, item2, item3) { } }
    public class GlobalModel { }
}
