// Lets the scripts' `using SF;` compile (the namespace has no types of its own).
namespace SF { }
