using ZalnoTec.Dependencias;
using SQLite;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace ZalnoTec.Model
{

    public class CFG_REGIAO_PROJETO : DratevikModel
    {
        public int CD_REGIAO_PROJETO { get; set; } //INTEGER NOT NULL PRIMARY KEY, -- Chave da associação entre região e projeto
        public string ID_REGIAO { get; set; } //VARCHAR (10) NOT NULL, -- ID da região
        public string ID_PROJETO { get; set; } //VARCHAR (10) NOT NULL, -- ID do projeto
    }

    public class Config : DratevikModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Valor { get; set; }
    }
    /// <summary>
    /// Every type that is serialized through the abstract base must be listed here, or the
    /// data-contract serializer rejects it.
    /// </summary>
    [KnownType(typeof(SEG_USUARIO))]
    [KnownType(typeof(Config))]
    [KnownType(typeof(SPP_GRUPOS_ATRIBUTOS))]
    [KnownType(typeof(SPP_ASSOC_PRESC_OPER))]
    [KnownType(typeof(SPP_GRUPOS_FUNCIONAIS))]
    [KnownType(typeof(SPP_ITENS_MED_INTENSIDADE))]
    [KnownType(typeof(SPP_LIMITES_VALIDACOES))]
    [KnownType(typeof(SPP_OBJETIVOS_MEDICAO))]
    [KnownType(typeof(SPP_PLANTIOS))]
    [KnownType(typeof(SPP_RESULTADOS2))]
    [KnownType(typeof(SPP_OPERACOES))]
    [KnownType(typeof(SPP_MEDICOES))]
    [KnownType(typeof(SPP_MEDICOES_PARCELAS))]
    [KnownType(typeof(SPP_DOMINANTES_AUDITORIA))]
    [KnownType(typeof(SPP_CONFIG_SECOES))]
    [KnownType(typeof(SPP_EXPERIMENTO_PARCELA))]
    [KnownType(typeof(SPP_EXP_TRATAMENTO_DADOS))]
    [KnownType(typeof(SPP_MOTIVOS_ANULACOES))]
    [KnownType(typeof(SPP_CONFIG_SISTEMA))]
    public abstract class DratevikModel
    {
        /// <summary>
        /// The Id here is a virtual, non-public member. Subclasses that declare their own public Id
        /// hide it rather than override it, so BackgroundColor reads this one.
        /// </summary>
        protected internal virtual int Id { get; set; }
        public Color BackgroundColor
        {
            get
            {
                // Odd Id values get the light grey shade and even or zero values get white, so
                // rows alternate when Ids are consecutive.
                return this.Id % 2 != 0 ? Color.FromHex("F8F8F8") : Color.White;
            }
        }
    }

    public class GenericModel
    {
        public int Id { get; set; }
        public Color BackgroundColor
        {
            get
            {
                // This mirrors DratevikModel.BackgroundColor for models that do not derive from
                // it.
                return this.Id % 2 != 0 ? Color.FromHex("F8F8F8") : Color.White;
            }
        }
    }

    public class PLA_OPERACAO_PROGRAMADA : DratevikModel
    {        
        public int ID { get; set; } //INTEGER PRIMARY KEY, -- Chave única da tabela
        public int CD_OPERACAO_PROGRAMADA { get; set; } //INTEGER NOT NULL, -- Chave única da operação programada
        public int CD_ORDEM_SERVICO { get; set; } //INTEGER NOT NULL, -- Chave da tabela de ordem de serviço
        public int CD_OPERACAO { get; set; } //INTEGER NOT NULL, -- Chave única do tipo de operação
        public int CD_PROCESSO { get; set; } //INTEGER NOT NULL, -- Chave única do processo.
        public int CD_USO_SOLO { get; set; } //INTEGER NOT NULL, -- Chave única do tipo de uso do solo
        public int CD_UNIDADE_GESTAO { get; set; } //INTEGER NOT NULL, -- Chave única da unidade de gestão
        
    }

    public class SEG_USUARIO : DratevikModel
    {
        [PrimaryKey]
        public int CD_USUARIO { get; set; } //INTEGER PRIMARY KEY, -- Chave da tabela de usuários
        public string DCR_USUARIO { get; set; } //VARCHAR (60) NOT NULL, -- Descrição do usuário
        public string DCR_LOGIN { get; set; } //VARCHAR (30) NOT NULL, -- Login do usuário
        public string DCR_SENHA { get; set; } //VARCHAR (15) NOT NULL, -- Senha do login
        public string CD_LANGUAGE { get; set; } //VARCHAR (5) DEFAULT NULL, -- Chave da tabela de multi-idioma
        public string FLAG_LIDER { get; set; }//CHARACTER (1) NOT NULL DEFAULT 'N', -- Mobile: Flag para informar que é líder de turma // BD : 'S' é 'N'
        public string FLAG_CONFIG { get; set; }//CHARACTER (1) NOT NULL DEFAULT 'N', -- Mobile: Flag para informar que o usuário pode realizar a manutenção do Dratevik Mobile (Config) // BD : 'S' é 'N'
                
        private string _flag_add_remove_parcela;
        public string FLAG_ADD_REMOVE_PARCELA
        {
            get { return _flag_add_remove_parcela; }
            // An empty or null value is stored as "N", so the getter never returns an empty string
            // once a value has been set.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _flag_add_remove_parcela = FLAG_ADD_REMOVE_PARCELA_VALUES.nao;
                }
                else
                {
                    _flag_add_remove_parcela = value;
                }
            }
        }
    }

    public class FLAG_ADD_REMOVE_PARCELA_VALUES
    {
        public static string sim { get { return "S"; } }
        public static string nao { get { return "N"; } }
    }

    public class FLAG_VALUES
    {
        public static string S { get { return "S"; } }
        public static string N { get { return "N"; } }
    }

    public class SIS_CONSTANTE : DratevikModel
    {
        public int ID { get; set; } //INTEGER PRIMARY KEY AUTOINCREMENT, -- Chave da tabela constante
        public int CD_CONSTANTE { get; set; } //INTEGER NOT NULL UNIQUE, -- Chave única do tipo de constante
        public string DCR_CONSTANTE { get; set; } //VARCHAR (120) NOT NULL, -- Descrição da constante
        public string NOM_TABELA { get; set; } //VARCHAR (60) NOT NULL, -- Nome da tabela no qual a constante é utilizada
        public string NOM_COLUNA { get; set; } //VARCHAR (30) NOT NULL, -- Nome da tabela no qual a constante é utilizada
        public int CD_REGISTRO_EGF { get; set; } //INTEGER NOT NULL, -- Mobile: Preenchido pelo coletor quando realiza a sincronização de dados
    }

    public class SPP_ASSOC_PRESC_OPER : DratevikModel
    {
        [PrimaryKey]
        public int CD_ASSOC_PRESC_OPER { get; set; } //INTEGER PRIMARY KEY, -- Chave primária tabela
        public int CD_OBJETIVO_MEDICAO { get; set; } //INTEGER NOT NULL, -- Chave única do objetivo da medição (Essa relação apontará para a prescrição)
        public int CD_OPERACAO { get; set; } //INTEGER NOT NULL, -- Chave da operação

        public string ABREV_OPERACAO { get; set; }

        public string DCR_OBJETIVO_MEDICAO
        {
            get {
                // This loads every SPP_MEDICOES row and filters in memory on each read. The first
                // match by objective supplies the abbreviation, and an empty string is returned
                // when there is none.
                var medi = App.Database.Get<SPP_MEDICOES>().Where(a => a.CD_OBJETIVO_MEDICAO == this.CD_OBJETIVO_MEDICAO).FirstOrDefault() ;
                if (medi == null) return "";
                return medi.ABREV_OBJETIVO_MEDICAO;
            }
        }
        public string PROCESSO
        {
            get
            {
                // This is the same lookup as DCR_OBJETIVO_MEDICAO, returning the service-order
                // description of the first matching measurement.
                var medi = App.Database.Get<SPP_MEDICOES>().Where(a => a.CD_OBJETIVO_MEDICAO == this.CD_OBJETIVO_MEDICAO).FirstOrDefault();
                if (medi == null) return "";
                return medi.DCR_ORDEM_SERVICO;
            }
        }
    }

    public class SPP_CLASSIFICACOES : DratevikModel
    {
        public int CD_CLASSIFICACAO { get; set; } //INTEGER NOT NULL PRIMARY KEY, -- Chave da tabela
        public int CD_ITENS_MEDICAO { get; set; } //INTEGER NOT NULL, -- Chave do item da medição a que está associada esta classificação
        public string ORIGEM { get; set; } //CHARACTER (1) NOT NULL DEFAULT 'O', -- Flag para informar a origem do registro
        public int VALOR_INICIO { get; set; } //INTEGER NOT NULL, -- Valor inicial para classificação
        public int VALOR_FIM { get; set; } //INTEGER NOT NULL, -- Valor final para classificação
        public string FLAG_EXCLUSIVO_AUDITORIA { get; set; } //CHARACTER (1) NOT NULL DEFAULT 'N', -- Flag para informar que este item está associado a medição de auditoria exclusiva
    }

    public class SPP_CONFIG_SECOES : DratevikModel
             
    {        
        [PrimaryKey]
        public int CD_CONFIG_SECAO { get; set; } //INTEGER PRIMARY KEY, -- Chave primária da tabela
        public int CD_OBJETIVO_MEDICAO { get; set; } //INTEGER NOT NULL, -- Chave extrangeira para objetivo de medição
        public int NUM_SEQ { get; set; } //INTEGER DEFAULT NULL, -- Número sequencial
        public string VLR_ALTURA { get; set; } //VARCHAR (2) NOT NULL, -- Indica a variável dominante da medição
        public string FLAG_RELATIVO { get; set; } //INTEGER NOT NULL DEFAULT 'F', -- Flag para informar se uma altura é relativa ou fixa pela variável dominante
        
    }

    public class SPP_CONFIG_SISTEMA : DratevikModel
    {
        public string FLAG_MOBILE_ENVIA_EMAIL_BKP { get; set; } //CHARACTER (1) NOT NULL DEFAULT 'N' -- Mobile: Flag para informar se é enviado backup durante a liberação de uma medição
        /// <summary>
        /// Only an exact uppercase "S" enables the e-mail backup. Null, "s" or any other value
        /// disables it.
        /// </summary>
        public bool enviarEmailLog { get { return FLAG_MOBILE_ENVIA_EMAIL_BKP == "S"; } }
        public string CD_CONFIG_SISTEMA { get; set; } //INTEGER PRIMARY KEY
        public string CD_LISTA_VAR_DOMINANTE { get; set; } //VARCHAR (30) NOT NULL DEFAULT '12,14,17', -- Códigos das variáveis que podem ser consideradas como dominantes.
        public string CD_LISTA_VAR_ALTURA { get; set; } //VARCHAR (30) NOT NULL, -- Lista de códigos de variáveis de altura que podem ser apresentadas nos grupos de dominante. Não informar a variável altura dominante.
        public string FLAG_TIPO_COORDENADA { get; set; } //CHARACTER (1) NOT NULL DEFAULT '1', -- Flag para informar qual o tipo de coordenada para coleta UTM ou Geográfica.
        public string FLAG_MOB_APRESENTACAO_VAR { get; set; } //CHARACTER (1) NOT NULL DEFAULT '2' -- Flag para informar a forma de visualização das variáveis na cubagem mobile. (1=Para Dominantes 2=Para Variáveis)
    }

    public class SPP_DOMINANTES_AUDITORIA : DratevikModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; } //INTEGER PRIMARY KEY
        public int CD_MEDICAO_PARCELA { get; set; } //INTEGER NOT NULL, -- Id da parcela que estão utlizando estas dominantes.
        public int? NUM_FILA { get; set; } //INTEGER DEFAULT NULL, -- Número da fila que estará recebendo as dominantes.
        public int? NUM_ARVORE { get; set; } //INTEGER DEFAULT NULL, -- Número da árvore a qual pertence esta dominante.
        public int? NUM_FUSTE { get; set; } //INTEGER DEFAULT NULL -- Número do fuste a qual pertence esta dominante.
    }

    public class SPP_EXPERIMENTO_PARCELA : DratevikModel
    {
        [PrimaryKey]
        public int CD_MEDICAO_PARCELA { get; set; } //INTEGER PRIMARY KEY
        public int CD_MEDICAO { get; set; } //INTEGER NOT NULL, -- Chave da prescrição da medição a que esta parcela está associada
        public int CD_MEDICAO_PLANTIO { get; set; } //INTEGER NOT NULL, -- Chave do plantio onde a parcela está associada e no qual calculamos o progresso da medição
        public int CD_PARCELA { get; set; } //INTEGER NOT NULL, -- Código da parcela lida do coletor durante o agendamento
        public string NOME_BLOCO { get; set; } //INTEGER NOT NULL, -- Número do bloco desta parcela (Qualificar a área que é colocada em teste).
        public string NOME_TRATAMENTO { get; set; } //INTEGER NOT NULL, -- Número do tratamento desta parcela (área que foi desenvolvida alguma atividade para verificar o incremento).
        public string NRO_PARCELA { get; set; } //VARCHAR (20) NOT NULL, -- Número da parcela do modelo experimental.
        public string DESC_PARCELA { get; set; } //TEXT DEFAULT NULL, -- Descrição da parcela.
        public int CD_EXP_TRATAMENTO { get; set; } //INTEGER NOT NULL, -- Chave da tabela de tratamento
        public int SEQ { get; set; } //INTEGER NOT NULL, -- Sequência da parcela. Usado para poder apresentar ordenado como exportado.
        public string FLAG_SINGLE_TREE { get; set; }//CHARACTER (1) NOT NULL DEFAULT 'N', -- Flag para informar se uma parcela é single tree (árvore única).
    }

    public class SPP_EXP_TRATAMENTO_DADOS : DratevikModel
    {
        [PrimaryKey]
        public int CD_EXP_TRATAMENTO_DADO { get; set; } //INTEGER PRIMARY KEY AUTOINCREMENT, -- Chave da tabela
        public int CD_EXP_TRATAMENTO { get; set; } //INTEGER DEFAULT NULL, -- Chave da tabela de tratamentos
        public string NOME_VARIAVEL { get; set; } //VARCHAR (30) NOT NULL, -- Nome da variável
        public string TXT_VARIAVEL { get; set; } //VARCHAR (30) DEFAULT NULL, -- Conteúdo caracter da variável
        public float VLR_VARIAVEL { get; set; } //NUMERIC (10,3) DEFAULT NULL, -- Conteúdo numérico da variável.
    }
            

    public class SPP_FORMA_TAMANHO : DratevikModel
    {        
        [PrimaryKey,AutoIncrement]
        public int CD_FORMA_TAMANHO { get; set; } //INTEGER AUTO INCREMENT PRIMARY KEY, -- chave da tabela
        public int CD_FORMA_PARCELA { get; set; } //INTEGER NOT NULL, -- Cogido da forma da parcela, relacionamento para a tabela de formas
        public int NUM_SEQUENCIA { get; set; } //INTEGER DEFAULT NULL, -- Sequencia dos dados na tela
        public string NOM_FORMA_PARCELA { get; set; } //VARCHAR (50) NOT NULL, -- Nome da forma da parcela
        public string FLAG_TIPO_TAMANHO { get; set; } //CHARACTER (1) NOT NULL, -- Flag para definir oque e o campo (C)omprimento, (L)argura ou (A)rea
        public int CD_VARIAVEL { get; set; } //INTEGER DEFAULT '0', -- Chave única da variável. Quando for utilizado variável de forma de parcela este campo deve ser informado. Este campo será preenchido na caixa de texto
        public string NOM_VARIAVEL { get; set; } //VARCHAR (50) DEFAULT NULL, -- Nome da variável que será preenchido na forma de parcela
        public int CD_TAMANHO_PARCELA { get; set; } //INTEGER DEFAULT '0', -- Chave única do tamanho da parcela, quando o tipo de tamanho for do tipo comprimento ou área este campo deve ser informado
        public decimal NUM_TAMANHO_PARCELA { get; set; } //NUMERIC (10,4) NOT NULL -- guarda os dados da forma de parcela
    }

    public class SPP_GRUPOS_ATRIBUTOS : DratevikModel
    {
        [PrimaryKey]
        public int CD_GRUPO_ATRIBUTO { get; set; } //INTEGER PRIMARY KEY, -- Chave da tabela de atributos 
        public int CD_GRUPO { get; set; } //INTEGER NOT NULL, -- Chave da tabela de tipos de atributos
        public int ID_COLETOR { get; set; } //INTEGER NOT NULL DEFAULT '1', -- Mobile: Identificador do coletor
        public string NOM_GRUPO_ATRIBUTO { get; set; } //VARCHAR (25) NOT NULL, -- Nome do grupo de atributo
        public string FLAG_FUSTE { get; set; } //CHARACTER (1) NOT NULL DEFAULT 'S' -- Flag atributo grupo de fuste 
        public double VLR_NOTA { get; set; } //NUMERIC -- Nota do atributo, usada nos totalizadores

    }

    public class SPP_GRUPOS_FUNCIONAIS : DratevikModel
    {
        public int CD_ASSOC_GR_FUNCIONAL { get; set; } //INTEGER PRIMARY KEY, -- Chave primária da tabela
        public int CD_GRUPO_FUNCIONAL { get; set; } //INTEGER NOT NULL, -- Chave estrangeira para a tabela grupo funcional
        public int CD_GRUPO_ATRIBUTO { get; set; } //INTEGER NOT NULL, -- Chave estrangeira para a tabela de grupo de atributo
    }

    public class SPP_ITENS_MED_INTENSIDADE : DratevikModel
    {
        [PrimaryKey]
        public int CD_ITENS_MED_INTENSIDADE { get; set; } //INTEGER PRIMARY KEY, -- Chave única do item de medição
        public int CD_ITENS_MEDICAO { get; set; } //INTEGER NOT NULL, -- Chave do item da medição
        public string FLAG_ORIGEM { get; set; } //CHARACTER (1) NOT NULL, -- Flag para informar a origem dos dados
        public int CD_GRUPO_FUNCIONAL { get; set; } //INTEGER DEFAULT NULL, -- Chave do grupo a que os atributos estão agrupado
        public int CD_GRUPO_ATRIBUTO { get; set; } //INTEGER DEFAULT NULL, -- Chave do grupo de atributo associado no cadastro de grupo de atributo.
        public string FLAG_TIPO { get; set; } //CHARACTER (1) NOT NULL, -- Flag para informar o tipo de item: Varchar, Numeric, Data, Listagem, Check list Ou Atributo Subjetivo
        public decimal VLR_FATOR { get; set; } //NUMERIC (6, 2) NOT NULL -- para servir de fator de multiplicação (em s para transformar para min) 
        public string FLAG_OBRIGATORIO { get; set; } //CHARACTER (1) NOT NULL DEFAULT 'N', -- Flag para informar se o preenchimento do atributo é obrigatório durante o coeto
        public int CD_NIVEL { get; set; } //INTEGER DEFAULT '1' -- Mobile: Nível do grupo funcional (Café Conilon - Demanda Externa)
    }

    public class SPP_LIMITES_VALIDACOES : DratevikModel
    {
        [PrimaryKey]
        public int CD_LIMITE_VALIDACAO { get; set; } //INTEGER PRIMARY KEY, -- Chave única desta tabela
        public int CD_ITENS_MEDICAO { get; set; } //INTEGER NOT NULL, -- Chave do item da medição
        public int CD_VARIAVEL { get; set; } //INTEGER DEFAULT '-1', -- Chave da variável manifestada pelo usuário
        public decimal NUM_LIMITE_INF { get; set; } //NUMERIC (8, 4) NOT NULL DEFAULT '0.0000', -- Valor do alerta inferior para valor não ser gravado na medição
        public decimal NUM_LIMITE_SUP { get; set; } //NUMERIC (8, 4) NOT NULL DEFAULT '0.0000', -- Valor do alerta superior para valor não ser gravado na medição
        public decimal NUM_LIMITE_AVISO_INF { get; set; } //NUMERIC (8, 4) NOT NULL DEFAULT '0.0000', -- Valor de aviso inferior para aceite do valor com alerta
        public decimal NUM_LIMITE_AVISO_SUP { get; set; } //NUMERIC (8, 4) NOT NULL DEFAULT '0.0000', -- Valor de aviso superior para aceite do valor com alerta
        public int CD_GRUPO_FUNCIONAL { get; set; } //INTEGER DEFAULT NULL, -- Chave do grupo funcional (Dependendo da flag será não será utilizado)
        public int CD_OCORRENCIA_CAMPO { get; set; } //INTEGER DEFAULT NULL, -- Chave da ocorrência de campo (Dependendo da flag será não será utilizado)
        public string FLAG_EXCLUSIVO_AUDITORIA { get; set; } //CHARACTER (1) NOT NULL DEFAULT 'N' -- Flag para informar que o critério de avaliação são aplicados somente na auditoria Mobile.
    }

    public class SPP_MEDICOES : DratevikModel
    {
        /// <summary>
        /// This hides the base Id and is excluded from the table. The inherited BackgroundColor
        /// reads the base Id, which stays at its default here, so that colour is always white.
        /// </summary>
        [Ignore]
        public int Id { get; set; }
        [PrimaryKey]
        public int CD_MEDICAO { get; set; } //INTEGER PRIMARY KEY, -- Chave única da tabela
        public int CD_MEDICAO_PLANTIO { get; set; } //INTEGER NOT NULL, -- Chave do plantio a que a medição está sendo realizada.
        public int CD_PRESCRICAO { get; set; } //INTEGER NOT NULL, -- Chave da prescrição do objetivo da medição
        public int CD_OBJETIVO_MEDICAO { get; set; } //INTEGER NOT NULL, -- Chave única do objetivo da medição
        public string ABREV_OBJETIVO_MEDICAO { get; set; }
        public int CD_PROGRAM_MEDICAO { get; set; } //INTEGER NOT NULL, -- Chave única do programa da medição
        public string DCR_PROGRAM_MEDICAO { get; set; } //VARCHAR (60) NOT NULL, -- Descrição do programa da medição
        public int CD_ORDEM_SERVICO { get; set; } //INTEGER NOT NULL, -- Chave da ordem de serviço
        public string DCR_ORDEM_SERVICO { get; set; } //VARCHAR (60) NOT NULL, -- Descrição da ordem de serviço
        public int CD_PLANTIO { get; set; } //INTEGER NOT NULL, -- Chave única do plantio (talhão programado)
        public int CD_USO_SOLO { get; set; } //INTEGER NOT NULL, -- Chave única do uso do solo
        public string ID_REGIAO { get; set; } //VARCHAR (10) NOT NULL, -- ID única da região
        public string ID_PROJETO { get; set; } //VARCHAR (10) NOT NULL, -- ID único do projeto
        public string CD_TALHAO { get; set; } //VARCHAR (30) NOT NULL, -- Código do talhão
        public int NUM_PARCELAS_PREV { get; set; } //INTEGER NOT NULL, -- Número de parcelas previstas para a medição
        public int NUM_PARCELAS_REAL { get; set; } //INTEGER NOT NULL, -- Número de parcelas realizadas para a medição
        public string DATA_PREV { get; set; } //DATE NOT NULL, -- Data previsão para realizar a medição
        public string FLAG_CUBAGEM { get; set; } //CHARACTER (1) NOT NULL, -- Flag para informar se a medição é de cubagem. SEMPRE ESTARÁ SETADO PARA 'S'
        public int CD_UNIDADE_GESTAO { get; set; } //INTEGER NOT NULL, -- Chave única da unidade de gestão
        public int CD_FORNECEDOR { get; set; } //INTEGER NOT NULL, -- Chave única do fornecedor
        public string FLAG_AUDITORIA { get; set; } //CHARACTER (1) NOT NULL, -- Flag para informar que a medição é de auditoria.
        public int CD_UNIDADE_OPERACIONAL { get; set; } //INTEGER NOT NULL -- Chave única da unidade operacional

        public string LINHATALHAO { get { return ID_REGIAO + "-" + ID_PROJETO + "-" + CD_TALHAO; } }
        [Ignore]
        public string OBJETIVO { get { return ZalnoTec.Resx.AppResources.operation + ":" + ABREV_OBJETIVO_MEDICAO; } }
        public string ICONE
        {
            get
            {
                // Red means no progress. Yellow means strictly between 0 and 1. Anything at or
                // above 1, including more real than expected parcels, is green.
                if (this.PROGRESSAO == 0)
                {
                    return "iconevermelho.png";
                }
                if (PROGRESSAO > 0 && PROGRESSAO < 1)
                {
                    return "iconeamarelo.png";
                }
                return "iconeverde.png";

            }
        }
        public string LINHAFINAL
        {
            get
            {
                // DATA_PREV is stored as text and parsed with the current culture. A null or
                // unparseable value throws from this getter.
                DateTime data = DateTime.Parse(this.DATA_PREV);
                return ZalnoTec.Resx.AppResources.expectedQty + " " + this.NUM_PARCELAS_PREV + "-" + ZalnoTec.Resx.AppResources.realQty + " " + this.NUM_PARCELAS_REAL + " - " + ZalnoTec.Resx.AppResources.expectedDate + " " + data.ToString("dd/MM");
            }
        }
        public Color BACKGROUNDCOLOR
        {
            get {
                // Rows alternate colour by CD_MEDICAO parity, not by list position, so adjacent
                // rows may share a colour.
                return Color.FromHex(this.CD_MEDICAO % 2 == 0 ? "ffffff" : "e0edf6");
            }
        }
        /// <summary>
        /// This formats the 0–1 fraction as a percentage using the current culture. Example: 0.66
        /// becomes "66.00 %" or similar, depending on the culture.
        /// </summary>
        public string PORC { get { return this.PROGRESSAO.ToString("P"); } }
        public double PROGRESSAO
        {
            get
            {
                try
                {
                    string command = @"SELECT 
                            COUNT(*) 
                        FROM 
                            SPP_MEDICOES_PARCELAS A 
                        WHERE 
                            A.CD_MEDICAO_PLANTIO = ? AND 
                            A.FLAG_ACAO_PARCELA NOT LIKE ?";
                    // This opens a connection through the dependency service on every read, so a
                    // list that binds ICONE and PORC queries the database several times per row.
                    var database = DependencyService.Get<ISQLite>().GetConnection();
                    // The getter overwrites NUM_PARCELAS_PREV with the live count of parcels whose
                    // action flag is not the remove value. Reading PROGRESSAO, PORC or ICONE
                    // therefore changes the expected count that LINHAFINAL shows.
                    this.NUM_PARCELAS_PREV = database.ExecuteScalar<int>(command, this.CD_MEDICAO_PLANTIO, FLAG_ACAO_PARCELA_VALUES.remove);
                }
                catch { }

                // Integer division truncates before the scale, so the result moves in
                // whole-percent steps. Example: 2 real of 3 expected gives 200 / 3 = 66, then
                // 0.66. Zero expected parcels yields 0 instead of dividing by zero.
                return this.NUM_PARCELAS_PREV == 0 ? 0 : (NUM_PARCELAS_REAL * 100 / NUM_PARCELAS_PREV) / 100.0;
            }
        }
    }
}
