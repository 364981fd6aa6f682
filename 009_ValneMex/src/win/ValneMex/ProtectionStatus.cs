using ValneMex.Alerts;

namespace ValneMex {
}
