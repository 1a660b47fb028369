// Stand-in for the NF-e library behind the NFe.Classes namespace, which no registry here serves:
// only the parts of an NF-e that Syretor.Util reads, written from those reads, with XmlSerializer
// attributes for the NF-e namespace so that a real NF-e XML deserializes into them.
// Elements not declared here are skipped by XmlSerializer.
using System.Xml.Serialization;
using NFe.Classes.Informacoes;

namespace NFe.Classes
{
    [XmlRoot("NFe", Namespace = Namespaces.Nfe)]
    [XmlType(Namespace = Namespaces.Nfe)]
    public class NFe
    {
        public infNFe infNFe { get; set; }
    }

    internal static class Namespaces
    {
        public const string Nfe = "http://www.portalfiscal.inf.br/nfe";
    }
}

namespace NFe.Classes.Informacoes
{
    using global::NFe.Classes.Informacoes.Detalhe;
    using global::NFe.Classes.Informacoes.Identificacao;

    [XmlType(Namespace = Namespaces.Nfe)]
    public class infNFe
    {
        [XmlAttribute]
        public string Id { get; set; }

        public ide ide { get; set; }

        [XmlElement("det")]
        public List<det> det { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Identificacao
{
    using global::NFe.Classes.Informacoes.Identificacao.Tipos;

    [XmlType(Namespace = Namespaces.Nfe)]
    public class ide
    {
        public FinalidadeNFe finNFe { get; set; }

        [XmlElement("NFref")]
        public List<NFref> NFref { get; set; }
    }

    [XmlType(Namespace = Namespaces.Nfe)]
    public class NFref
    {
        public string refNFe { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Identificacao.Tipos
{
    public enum FinalidadeNFe
    {
        [XmlEnum("1")] fnNormal = 1,
        [XmlEnum("2")] fnComplementar = 2,
        [XmlEnum("3")] fnAjuste = 3,
        [XmlEnum("4")] fnDevolucao = 4
    }
}

namespace NFe.Classes.Informacoes.Detalhe
{
    using global::NFe.Classes.Informacoes.Detalhe.ProdEspecifico;

    [XmlType(Namespace = Namespaces.Nfe)]
    public class det
    {
        public prod prod { get; set; }

        public string infAdProd { get; set; }
    }

    [XmlType(Namespace = Namespaces.Nfe)]
    public class prod
    {
        public string cProd { get; set; }

        public string xProd { get; set; }

        [XmlElement("veicProd", typeof(veicProd))]
        public List<ProdutoEspecifico> ProdutoEspecifico { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Detalhe.ProdEspecifico
{
    [XmlType(Namespace = Namespaces.Nfe)]
    public abstract class ProdutoEspecifico
    {
    }

    [XmlType(Namespace = Namespaces.Nfe)]
    public class veicProd : ProdutoEspecifico
    {
        public string chassi { get; set; }
    }
}
