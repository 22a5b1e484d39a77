// Shared by the filter forms and the calendars of rooms and resources.
var Reservas = (function () {
    // The feeds write dates as DataContractJsonSerializer does: "\/Date(ms+hhmm)\/".
    function data(valor) {
        var m = /\/Date\((-?\d+)/.exec(valor || '');
        return m ? new Date(parseInt(m[1], 10)) : valor;
    }

    // Fills the select with an option for each item of the JSON list at url.
    function preenche(select, url, valor, texto) {
        return fetch(url).then(function (r) { return r.json(); }).then(function (lista) {
            lista.forEach(function (item) { select.add(new Option(texto(item), valor(item))); });
        });
    }

    var rotulos = {
        professor: 'Professor', turma: 'Turma', disciplina: 'Disciplina', qtdeAlunos: 'Alunos',
        responsavel: 'Responsável', dataReserva: 'Reservado em', complemento: 'Complemento',
        recursosAdicionais: 'Recursos adicionais'
    };

    function mostraDetalhes(evento, destino) {
        var p = evento.extendedProps, info = p.eventInformation || {};
        var linhas = [['Evento', evento.title], ['Início', evento.start.toLocaleString()]];
        if (evento.end)
            linhas.push(['Fim', evento.end.toLocaleString()]);
        if (p.roomInformation) {
            var s = p.roomInformation;
            linhas.push(['Sala', [s.sala, s.bloco, s.predio, s.campus].filter(Boolean).join(', ')]);
        }
        if (p.resourceInformation)
            linhas.push(['Recurso', p.resourceInformation.nome]);
        Object.keys(rotulos).forEach(function (chave) {
            var v = info[chave];
            if (v === undefined || v === null || v === '')
                return;
            linhas.push([rotulos[chave], chave === 'dataReserva' ? data(v).toLocaleString() : [].concat(v).join(', ')]);
        });
        var lista = document.createElement('dl');
        linhas.forEach(function (linha) {
            lista.appendChild(document.createElement('dt')).textContent = linha[0];
            lista.appendChild(document.createElement('dd')).textContent = linha[1];
        });
        destino.replaceChildren(lista);
    }

    // The calendar of the feed at url, with the page's filters passed on to it.
    function calendario(elemento, detalhes, url, filtros) {
        var c = new FullCalendar.Calendar(elemento, {
            initialView: 'timeGridWeek',
            headerToolbar: { left: 'prev,next today', center: 'title', right: 'timeGridDay,timeGridWeek,dayGridMonth' },
            events: { url: url, extraParams: filtros },
            eventDataTransform: function (e) {
                e.start = data(e.start);
                e.end = data(e.end);
                return e;
            },
            eventClick: function (info) { mostraDetalhes(info.event, detalhes); }
        });
        c.render();
        return c;
    }

    return { preenche: preenche, calendario: calendario };
})();
